using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class UI_AnimatorSequence : MonoBehaviour
{
    public struct ObjectUiAnimators
    {
        public List<UI_AnimatorBase> uiAnimators;

        /// <summary>
        /// A default-constructed struct would leave the list null. This constructor creates an
        /// empty list.
        /// </summary>
        public ObjectUiAnimators(bool t)
        {
            uiAnimators = new List<UI_AnimatorBase>();
        }
    }

    public bool sequenceOnEnable;
    
    public GameEvent sequenceForwardDoneEvent;
    public GameEvent sequenceBackwardsDoneEvent;
    
    private Dictionary<int, List<UI_AnimatorBase>> objectUiAnimators;
    private int numberOfSequenceSteps;
    public float delayBefore = 1f;
    public float delayBetween = 1f;
    public float delayAfter = 1f;
    private WaitForSeconds waitBetween;
    private WaitForSeconds waitAfter;
    private  WaitForSeconds waitBefore;

    private void Start()
    {
        numberOfSequenceSteps = Initialize();
        // The waits are built once, so changing the delay fields after Start has no effect.
        waitBefore = new WaitForSeconds(delayBefore);
        waitBetween = new WaitForSeconds(delayBetween);
        waitAfter = new WaitForSeconds(delayAfter);
    }

    private void OnEnable()
    {
        if (sequenceOnEnable)
        {
            PlaySequenceForward();
        }

    }

    private void OnDisable()
    {
        // Stopping here means a re-enable restarts the sequence from the first step instead of
        // resuming.
        StopAllCoroutines();
    }

    int Initialize()
    {
        //Put all UI animators under this game object in a Dictionary in which the key is the animator itself
        //and the value is the instance ID of the game object it is on.
        //The first dictionary is by using a loop. Could be done by using linq, but then it is less readable
        var _objectUiAnimators = GetComponentsInChildren<UI_AnimatorBase>(true);
        var _objectUiAnimatorsLength = _objectUiAnimators.Length;
        Dictionary<UI_AnimatorBase, int> _objectUiAnimatorsDict = new Dictionary<UI_AnimatorBase, int>(_objectUiAnimatorsLength);
        for (int i = 0; i < _objectUiAnimatorsLength; i++)
        {
            _objectUiAnimatorsDict.Add(_objectUiAnimators[i], _objectUiAnimators[i].gameObject.GetInstanceID());
        }

        //Seems to be hard NOT to use GroupBy -> https://stackoverflow.com/questions/13516029/how-to-do-the-equivalent-of-group-by-in-linq-using-c-sharp
        //Else I would have used Distinct method, then you don't have to convert to list after IEnumerable.
        //Group the UI_AnimatorBase's by their game object's ID (key), and convert every group to a dictionary
        //entry whose value is the list of animators in that group
        objectUiAnimators = new Dictionary<int, List<UI_AnimatorBase>>();
        objectUiAnimators = _objectUiAnimatorsDict.GroupBy(x => x.Value)
                .ToDictionary(t => t.Key, t => t.Select(r => r.Key).ToList());

        return objectUiAnimators.Count;
    }

    public void AddNewToSequence(GameObject _object)
    {
        // Inactive children are not included here, while Initialize does include them.
        var _objectUiAnimators = _object.GetComponentsInChildren<UI_AnimatorBase>();
        int _objectUiAnimatorsLength = _objectUiAnimators.Length;
        Dictionary<UI_AnimatorBase, int> _objectUiAnimatorsDict = new Dictionary<UI_AnimatorBase, int>(_objectUiAnimatorsLength);
        for (int i = 0; i < _objectUiAnimatorsLength; i++)
        {
            _objectUiAnimatorsDict.Add(_objectUiAnimators[i], _objectUiAnimators[i].gameObject.GetInstanceID());
        }
        var _objectUiAnimatorsDictUpdate = _objectUiAnimatorsDict.GroupBy(x => x.Value)
                .ToDictionary(t => t.Key, t => t.Select(r => r.Key).ToList());
        var valueLists = _objectUiAnimatorsDictUpdate.Values.ToList();
        _objectUiAnimatorsDictUpdate.Clear(); //By re-adding we can change the key, so that it won't be the same as previous objectUIAnimators
        for (int i = 0; i < valueLists.Count; i++)
        {
            // Keys are offset by the current step count so that new steps come after the existing
            // ones. For example, with 3 existing steps and 2 new objects, the new keys are 3 and
            // 4.
            _objectUiAnimatorsDictUpdate.Add(i + numberOfSequenceSteps, valueLists[i]);
        }
        for (int i = 0; i < _objectUiAnimatorsDictUpdate.Count; i++)
        {
            // Dictionary.Add throws if a key is already in use, for example when new keys collide
            // with ones added earlier.
            objectUiAnimators.Add(_objectUiAnimatorsDictUpdate.ElementAt(i).Key, _objectUiAnimatorsDictUpdate.ElementAt(i).Value);
        }

        numberOfSequenceSteps = objectUiAnimators.Count;
    }
    
    //Only used for single object (not multiple in one step), sequenceAnimator only works then by Dictionary.Add
    public void AddOneToSeq(UI_AnimatorBase _uI_Animator)
    {
        List<UI_AnimatorBase> templist = new List<UI_AnimatorBase>();
        templist.Add(_uI_Animator);
        // The step count doubles as the next free key. Add throws if that key is already taken.
        objectUiAnimators.Add(numberOfSequenceSteps, templist);
        numberOfSequenceSteps++;
    }

    public void PlaySequenceForward()
    {
        StartCoroutine(SequenceForward());
    }
    //Parameter passed to sequenceBackwardsDoneEvent when done
    //With -1 the event is raised without a parameter
    public void PlaySequenceBackwards(int param )
    {
        StartCoroutine(SequenceBackwards(param));
    }
    
    //When adding a new object to the sequencing animator, you should reinit this animator
    public void ReInit()
    {
        // This rebuilds the steps only from this object's children, so steps added from other
        // objects are dropped.
        numberOfSequenceSteps = Initialize();
    }

    IEnumerator SequenceForward()
    {
        yield return waitBefore ?? new WaitForSeconds(delayBefore); //Delay before animation
        for (int i = 0; i < numberOfSequenceSteps; i++)
        {
            // Steps are read by position in the dictionary's enumeration order, so the sequence
            // order is the order in which keys were added. Each ElementAt call walks the
            // dictionary from the start.
            if (objectUiAnimators.ElementAt(i).Value[0].gameObject.activeInHierarchy)   //Check if the 'object' is active in hierarchy
            {
                for (int j = 0; j < objectUiAnimators.ElementAt(i).Value.Count; j++)    //Number of gameObject's/parents with child uiAnimators to play at once 
                {
                    objectUiAnimators.ElementAt(i).Value[j].ShowAnimation();
                }
                // The wait also follows the last step. The forward pass never uses delayAfter.
                yield return waitBetween; //Delay between animation steps
            }
            else
            {
                // The forward pass ends at the first step whose first animator is inactive, and
                // later steps are not played. The done event below is still raised.
                break;
            }
        }

        if (sequenceForwardDoneEvent != null)
        {
            sequenceForwardDoneEvent.Raise();
        }
        Debug.Log("SequenceForward");
        yield return null;

    }
    IEnumerator SequenceBackwards(int param)
    {
        // Steps hide in reverse order of showing, from the last key down to the first.
        for (int i = numberOfSequenceSteps - 1; i >=0 ; i--)
        {
            // Unlike the forward pass, an inactive step is skipped here and the remaining steps
            // still hide.
            if (objectUiAnimators.ElementAt(i).Value[0].gameObject.activeInHierarchy)   //Check if the 'object' is active in hierarchy
            {
                for (int j = 0; j < objectUiAnimators.ElementAt(i).Value.Count; j++)    //Number of gameObject's/parents with child uiAnimators to play at once
                {
                    objectUiAnimators.ElementAt(i).Value[j].HideAnimation();
                }
                yield return waitBetween; //Delay between animation steps
            }
        }

        yield return waitAfter; //Delay after animation
        if (sequenceBackwardsDoneEvent != null)
        {
            // -1 marks "no parameter", so -1 itself can never be passed through to the event.
            if (param == -1)
            {
                sequenceBackwardsDoneEvent.Raise();
            }
            else
            {
                sequenceBackwardsDoneEvent.Raise(param);
            }
        }
        yield return null;
    }
}
