/*
 * Drives one slot token on the game board. It stores an address string, a slot index and a pair of
 * byte arrays given to SetRandomness, and changes its visuals as it becomes submittable, opened or
 * winning. Start finds a shared address panel, its line control and the GameController by tag.
 * ToggleAddressText can show that panel for this token, move it over from another token, or hide
 * it when this token is clicked again. When the token is in its opening state, it also passes its
 * randomness and slot index to the GameController and opens the bet confirmation panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class Token : MonoBehaviour
{

    public Image backGroundImg;

    public Color colorOpened;
    public Color colorClosed;
    public Color colorWin;

    public Image revealImage;

    public GameObject fxSystem;

    public GameObject winFxSystem;

    private TransactionMessage adressText;

    private Control_UILine lineControl;

    private string addressString;

    private byte[] rByte;

    private byte[] hashByte;

    private bool openingState;

    private bool isOpen;

    private GameController gameController;

    private int slotIDX;

    

    void Start()
    {
        // The true argument includes inactive children, since the panel is shown and hidden by
        // ToggleAddressText; both tags must exist in the scene or Start throws.
        adressText = GameObject.FindGameObjectWithTag("AdressTxt").GetComponentInChildren<TransactionMessage>(true);
        lineControl = adressText.GetComponentInChildren<Control_UILine>();
        gameController = GameObject.FindGameObjectWithTag("GameController").GetComponent<GameController>();
    }



    public void ResetAddress() {

        addressString = "";
    }

    public void SetAddress(string _address) {

        addressString = _address;
    }

    public string GetAddress() {

        return addressString;
    }



    public void ToggleAddressText(){

        if (!adressText.gameObject.activeInHierarchy){

            adressText.SetHashTxt(addressString);
            adressText.gameObject.SetActive(true);
            lineControl.SetTargetPoint(transform);
            lineControl.StartAnimation();

            // The returned array is not used here; the call only logs both arrays when both are
            // set.
            GetRandomness(); //Reenter for update context- Prepare for open 

            if(openingState){

                gameController.SetCurrentRandomness(rByte, slotIDX);
                gameController.OpenBetConfirm_Panel();
            }

        }
        else{

            // An instance ID different from lineControl.GetCallerID() retargets the open panel to
            // this token, while the same ID closes it.
            if(transform.GetInstanceID() != lineControl.GetCallerID()){
 
                adressText.SetHashTxt(addressString);
                lineControl.SetTargetPoint(transform);
                lineControl.StartAnimation();

                GetRandomness();

                if (openingState)
                {

                    gameController.SetCurrentRandomness(rByte, slotIDX);
                    gameController.OpenBetConfirm_Panel();
                }

            }
            else{

                adressText.gameObject.SetActive(false);
            }

        
        }

    }

    public void SetBgColor(Color _c) {

        backGroundImg.color = _c;
    }
    

    public void SetActiveForRandomnessSubmission(){

        // Without both arrays the token only shows its reveal image and openingState stays false,
        // so clicks will not open the bet panel.
        if(rByte == null || hashByte == null){

            revealImage.gameObject.SetActive(true);

        }else{

            openingState = true;

            fxSystem.SetActive(true);
        }

    }

    public void SetOpened(){

        isOpen = true;
        // Clearing openingState means later clicks only show the address instead of offering a
        // bet.
        openingState = false;

        fxSystem.SetActive(false);

        revealImage.color = colorOpened;
        revealImage.gameObject.SetActive(true);
    }

    public bool GetOpened(){

        return isOpen;
    }

    public void SetWinning() {

        openingState = false;

        fxSystem.SetActive(false);

        winFxSystem.SetActive(true);

        revealImage.color = colorWin;
        revealImage.gameObject.SetActive(true);
    }



    public void SetRandomness(byte[] _rByte, byte[] _hashByte) {

        rByte = _rByte;
        hashByte = _hashByte;
    }

    public byte[] GetRandomness(){

        // Returns rByte only when hashByte is also set; with either array missing it returns null.
        if (rByte != null && hashByte != null){

            Debug.Log("TOKEN R: 0x" + System.BitConverter.ToString(rByte).Replace("-", "").ToLower());
            Debug.Log("TOKEN R: 0x" + System.BitConverter.ToString(hashByte).Replace("-", "").ToLower());
            return rByte;

        }
        return null;
    }



    public void SetSlotIDX(int _slotIdx) {

        slotIDX = _slotIdx;
    }

    public int GetSlotIdx() {

        return slotIDX;
    }


}
