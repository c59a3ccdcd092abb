/*
 * Keeps one account's public address, encrypted keystore JSON and private key string alive across
 * scene loads, reachable through the static accountManager. The first instance to wake claims the
 * static and is kept on load; later instances destroy themselves. GetPrivateKey decrypts the
 * stored keystore with a password, stores the hex result through SetPKey and returns it.
 */
using UnityEngine;
using Nethereum.KeyStore;

public class PersistentAccountManager : MonoBehaviour
{

    public static PersistentAccountManager accountManager;

    public string publicAddress;

    private string encryptedJsonKey;

    private string pKey;


    private void Awake(){


        // A copy that wakes later, for example when a scene containing this object is loaded
        // again, is destroyed so the static keeps pointing at the first.
        if(accountManager == null){

            accountManager = this;

            DontDestroyOnLoad(gameObject);
        }else if(this != accountManager){

            Destroy(gameObject);
        }


    }


    public string GetPublicAddress(){

        return publicAddress;
    }


    public string GetEncryptedJsonKey(){

        return encryptedJsonKey;
    }

    public string GetPKey() {

        return pKey;
    }


    private string GetPrivateKey(string password) {

        var service = new KeyStoreService();

        var privateKeyBytes = service.DecryptKeyStoreFromJson(password, encryptedJsonKey);

        string resultString = ByteArrayToString(privateKeyBytes);

        SetPKey(resultString);

        return resultString;
    }




    public void SetPublicAddress(string _pAddress) {

        publicAddress = _pAddress;
    }

    public void SetEncryptedJsonKey(string _enJKey) {

        encryptedJsonKey = _enJKey;
    }

    public void SetPKey(string _pKey) {

        pKey = _pKey;
    }


    public string ByteArrayToString(byte[] ba){

        // BitConverter gives "AB-01" for the bytes 0xAB and 0x01; removing dashes and lowering
        // case yields "0xab01".
        return "0x" + System.BitConverter.ToString(ba).Replace("-", "").ToLower();
    }


}
