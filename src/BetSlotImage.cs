/*
 * Shows one betting slot and keeps a list of Token objects created under tokenHolder for it. The
 * ActivateToken overloads create tokens, and the overloads that take an address leave them hidden
 * until ShowTokens or ShowLastToken turns them on. DeactivateToken, ClearTokens and disabling the
 * component destroy them. The slot-index checks scan the list for the first token with a matching
 * index and may mark it opened or winning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BetSlotImage : MonoBehaviour
{
    public TextMeshProUGUI percentTxt;
    public TextMeshProUGUI multiplerTxt;

    public Token tokenPrefab;
    public Button slotBtn;

    public RectTransform tokenHolder;

    /// <summary>
    /// Created in Awake, so every other method relies on Awake having run. Tokens stay in creation
    /// order, so the last element is always the newest token.
    /// </summary>
    private List<Token> tokens;
    private float percent;

    private void Awake()
    {
        tokens = new List<Token>();
    }

    private void OnDisable()
    {
        // Disabling the slot destroys every token, so re-enabling it starts from an empty list.
        ClearTokens();
    }

    public void ActivateToken(Color _color)
    {
        // Unlike the other overloads, this token stays active and gets no slot index or address.
        Token tkn = Instantiate(tokenPrefab, tokenHolder);
        tkn.SetBgColor(_color);
        tokens.Add(tkn);
    }

    public void ActivateToken(Color _color, string _address, int _slotIDX)
    {
        Token tkn = Instantiate(tokenPrefab, tokenHolder);
        tkn.SetSlotIDX(_slotIDX);
        tkn.SetBgColor(_color);
        tkn.SetAddress(_address);
        // Hidden until ShowTokens or ShowLastToken activates it.
        tkn.gameObject.SetActive(false);
        tokens.Add(tkn);
    }

    public void ActivateToken(Color _color, string _address, RandHashUtils.RandHashPair pair)
    {
        Token tkn = Instantiate(tokenPrefab, tokenHolder);
        // The slot index comes from the pair here rather than from a separate argument, and the
        // token is also flagged for randomness submission.
        tkn.SetRandomness(pair.rBytes, pair.hashBytes);
        tkn.SetSlotIDX(pair.idx);
        tkn.SetActiveForRandomnessSubmission();
        tkn.SetBgColor(_color);
        tkn.SetAddress(_address);
        tkn.gameObject.SetActive(false);
        tokens.Add(tkn);
    }

    public void ClearTokens()
    {
        // Walks backwards so each removal leaves the entries not yet visited at their indices.
        for (int i = tokens.Count - 1; i >= 0; i--)
        {
            Destroy(tokens[i].gameObject);
            tokens.Remove(tokens[i]);
        }
        tokens.Clear();
    }

    public void DeactivateToken()
    {
        // Does nothing on an empty list; otherwise only the most recently added token is
        // destroyed.
        if (tokens.Count <= 0) return;

        Destroy(tokens[tokens.Count - 1].gameObject);
        tokens.Remove(tokens[tokens.Count - 1]);
    }

    public void SetSlotAvailability(bool _available)
    {
        slotBtn.interactable = _available;
    }

    public void SetPercent(float _p)
    {
        percent = _p;
    }

    public float GetPercent()
    {
        return percent;
    }

    public void ShowTokens()
    {
        for (int i = 0; i < tokens.Count; i++)
        {
            tokens[i].gameObject.SetActive(true);
        }
    }

    public void ShowLastToken()
    {
        StartCoroutine(ShowLastTkn());
    }

    /// <summary>
    /// Marks only the first token whose slot index matches, and returns false when none matches.
    /// </summary>
    public bool OnBetOpenedCheck(int slotIndex)
    {
        for (int i = 0; i < tokens.Count; i++)
        {
            if (tokens[i].GetSlotIdx() == slotIndex)
            {
                tokens[i].SetOpened();
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Same search as OnBetOpenedCheck, but SetOpened is called only if the token is not opened
    /// yet. It returns true for any match, opened before or not.
    /// </summary>
    public bool CheckIfOpen(int slotIndex)
    {
        for (int i = 0; i < tokens.Count; i++)
        {
            if (tokens[i].GetSlotIdx() == slotIndex)
            {
                if (!tokens[i].GetOpened())
                {
                    tokens[i].SetOpened();
                }
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A pure lookup that changes no token.
    /// </summary>
    public bool SlotIdMatchCheck(int slotIndex)
    {
        for (int i = 0; i < tokens.Count; i++)
        {
            if (tokens[i].GetSlotIdx() == slotIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Marks only the first matching token as winning.
    /// </summary>
    public bool OnBetWinCheck(int slotIndex)
    {
        for (int i = 0; i < tokens.Count; i++)
        {
            if (tokens[i].GetSlotIdx() == slotIndex)
            {
                tokens[i].SetWinning();
                return true;
            }
        }
        return false;
    }

    private IEnumerator ShowLastTkn()
    {
        // Defers activation of the newest token to the end of the current frame.
        yield return new WaitForEndOfFrame();

        tokens[tokens.Count - 1].gameObject.SetActive(true);
    }
}
