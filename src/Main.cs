/*
 * Runs a one-off check of every localization term in the first I2 Localization source and logs a
 * report of markup tokens that are unknown or not properly nested. CheckAllKeys waits three
 * seconds, then, for each term and language, splits the text at "(n)" markers and passes each
 * piece to CheckLine. GetTokensInLine collects "<...>" and "[...]" tokens into allTokensList and
 * checks angle tokens against validTokensList as it goes. CheckTokensGot then pairs openings with
 * closings and adds warnings and errors to reportList. These methods share their scan state
 * through fields, and DebugTokens prints the report after the last term.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class Main : MonoBehaviour
{
    /// <summary>
    /// Filled in the inspector with tokens in their collected form, such as "&lt;b&gt;". Closing
    /// angle tokens are compared after their slash is removed.
    /// </summary>
    public List<string> validTokensList;

    private void Awake()
    {
        StartCoroutine(CheckAllKeys());
    }

    private List<string> allTokensList = new List<string>();
    private bool generatingNewToken;
    private bool addValuesToNewToken;
    /// <summary>
    /// Set by '{' and cleared by '}'. While it is set, '[', ']', '&lt;' and '&gt;' neither start
    /// nor end tokens.
    /// </summary>
    private bool ignoreGenerateNewToken = false;
    private bool[] usedIndex;
    /// <summary>
    /// The token being built. It is a field, so a token left unclosed at the end of one piece
    /// carries on into the next piece.
    /// </summary>
    private string newToken = string.Empty;

    private List<string> reportList = new List<string>();

    private string currentKeyChecking = "TEST_KEY";
    private string currentLanguageChecking = "TestLenguage";

    public System.Collections.IEnumerator CheckAllKeys()
    {
        Debug.Log("Starting check in 3 seconds...");
        yield return new WaitForSeconds(3);
        Debug.Log("Start");

        LocalizationManager.UpdateSources();
        InitAllVariables();
        var languages = LocalizationManager.GetAllLanguages();
        List<int> languagesIndex = new List<int>();
        for (int i = 0; i < languages.Count; i++)
        {
            // Built in the same order as the language names, so position j matches
            // GetAllLanguages()[j]. A language missing from source 0 gets a negative index and is
            // skipped below.
            languagesIndex.Add(LocalizationManager.Sources[0].GetLanguageIndex(languages[i]));
        }

        var keys = LocalizationManager.Sources[0].mTerms;
        for (int i = 0; i < keys.Count; i++)
        {
            currentKeyChecking = keys[i].Term;
            for (int j = 0; j < languagesIndex.Count; j++)
            {
                if (languagesIndex[j] < 0) continue;
                currentLanguageChecking = LocalizationManager.GetAllLanguages()[j];
                List<string> splitStrings = SplitLabelsForDialogs(keys[i].Languages[languagesIndex[j]]);
                for (int k = 0; k < splitStrings.Count; k++)
                {
                    CheckLine(splitStrings[k]);
                }

                // Yields once for each term and language pair, which spreads the scan over many
                // frames.
                yield return new WaitForEndOfFrame();
            }
        }
        DebugTokens();
        // End of keys
    }

    /// <summary>
    /// Splits the text at "(n)" markers and drops the markers. For example, "A(n)B" is traced as
    /// 'A' added to the label, "(n" held as open, then ')' closes the marker and stores "A". 'B'
    /// starts a new label, and the end of the text stores "B", giving ["A","B"].
    /// </summary>
    private List<string> SplitLabelsForDialogs(string dialog)
    {
        bool openSplitVariableCharacter = false;
        bool foundN = false;
        List<string> result = new List<string>();
        string cleanLabel = string.Empty;
        string openSplitVariableString = string.Empty;
        for (int i = 0; i < dialog.Length; i++)
        {
            switch (dialog[i])
            {
                case '(':
                    if (!openSplitVariableCharacter)
                    {
                        openSplitVariableCharacter = true;
                        openSplitVariableString += '(';
                    }
                    else
                    {
                        // There is not explicit error, since normal letters can contain "()" as well, we need to detect other variables/tokens/...
                        cleanLabel += dialog[i];
                        openSplitVariableString = string.Empty;
                        openSplitVariableCharacter = false;
                        foundN = false;
                    }
                    break;
                case 'n':
                    if (openSplitVariableCharacter && !foundN)
                    {
                        foundN = true;
                        openSplitVariableString += 'n';
                    }
                    else
                    {
                        cleanLabel += openSplitVariableString + dialog[i];
                        openSplitVariableString = string.Empty;
                        openSplitVariableCharacter = false;
                        foundN = false;
                    }
                    break;
                case ')':
                    if (openSplitVariableCharacter && foundN)
                    {
                        // A full "(n)" marker ends the current piece, and the marker itself is not
                        // kept.
                        result.Add(cleanLabel);
                        cleanLabel = string.Empty;
                        openSplitVariableString = string.Empty;
                        openSplitVariableCharacter = false;
                        foundN = false;
                    }
                    else
                    {
                        // There is not explicit error, since normal letters can contain "()" as well, we need to detect other variables/tokens/...
                        cleanLabel += openSplitVariableString + dialog[i];
                        openSplitVariableString = string.Empty;
                        openSplitVariableCharacter = false;
                        foundN = false;
                    }
                    break;
                default:
                    cleanLabel += dialog[i];
                    openSplitVariableCharacter = false;
                    foundN = false;
                    break;
            }
        }

        // The last piece is added even when it is empty, so the result always has at least one
        // entry, and text with no marker comes back whole.
        result.Add(cleanLabel);
        return result;
    }

    private void CheckLine(string lineToCheck)
    {
        GetTokensInLine(lineToCheck);
        CheckTokensGot();
    }

    /// <summary>
    /// Worked example: "&lt;b&gt;hi&lt;/b&gt;" yields "&lt;b&gt;" and then "&lt;/b&gt;". The text
    /// between the tokens is skipped because generatingNewToken is false there.
    /// </summary>
    private void GetTokensInLine(string lineToCheck)
    {
        char temp;
        for (int i = 0; i < lineToCheck.Length; i++)
        {
            temp = lineToCheck[i];
            switch (temp)
            {
                case '[':
                    if (ignoreGenerateNewToken) break;
                    // Init token generation
                    newToken = "[";
                    generatingNewToken = true;
                    addValuesToNewToken = true;
                    break;
                case ']':
                    if (ignoreGenerateNewToken) break;
                    // End of token list
                    newToken += "]";
                    generatingNewToken = false;
                    addValuesToNewToken = true;
                    // Square-bracket tokens go straight into the list without the valid-token
                    // check.
                    AddNewTokenToList(newToken);
                    break;
                case '{':
                    ignoreGenerateNewToken = true;
                    break;
                case '}':
                    ignoreGenerateNewToken = false;
                    break;
                case '<':
                    if (ignoreGenerateNewToken) break;
                    // Init token generation
                    newToken = "<";
                    generatingNewToken = true;
                    addValuesToNewToken = true;
                    break;
                case '>':
                    if (ignoreGenerateNewToken) break;
                    // End of token list
                    newToken += ">";
                    generatingNewToken = false;
                    addValuesToNewToken = true;
                    // The token is checked before it is added, and it still joins the list for the
                    // nesting check even if it is reported.
                    CheckExistingToken(newToken);
                    AddNewTokenToList(newToken);
                    break;
                case '=':
                    if (generatingNewToken)
                    {
                        // Characters after '=' are dropped, so "[color=red]" is collected as
                        // "[color]".
                        addValuesToNewToken = false;
                    }

                    break;
                default:
                    if (generatingNewToken && addValuesToNewToken)
                    {
                        newToken += temp;
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// An angle token starting with "&lt;/" is compared in its opening form, so "&lt;/b&gt;" looks
    /// up "&lt;b&gt;". Any other token is looked up as it is, and a miss adds a warning naming the
    /// current term and language.
    /// </summary>
    private void CheckExistingToken(string token)
    {
        // Only check "begin" tokens
        if (token[0] == '<')
        {
            if (token[1] == '/')
            {
                // Removing "/" and converting <//n into <n
                string convertedTokenToCompare = "<" + token.Substring(2, token.Length - 2);
                if (!validTokensList.Contains(convertedTokenToCompare))
                {
                    reportList.Add("WARNING - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not in valid tokens list");
                }
            }
            else
            {
                if (!validTokensList.Contains(token))
                {
                    reportList.Add("WARNING - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not in valid tokens list");
                }
            }
        }
        else
        {
            if (!validTokensList.Contains(token))
            {
                reportList.Add("WARNING - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not in valid tokens list");
            }
        }
    }

    private void CheckTokensGot()
    {
        // An odd count means at least one token has no partner, so the line is reported before any
        // pairing is tried.
        bool evenList = allTokensList.Count % 2 == 0;
        bool nonClosedOpened = false;
        // There are no tokens in the line
        if (allTokensList.Count == 0)
        {
            allTokensList.Clear();
            return;
        }

        // Odd list -> nonClosedTokens
        if (!evenList)
        {
            // The list is cleared on every return path, which gives each piece a fresh token list.
            reportList.Add("ERROR - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not closed correctly (Odd list)");
            allTokensList.Clear();
            return;
        }

        // Empty stack
        Stack<string> openTokensStack = new Stack<string>();

        // Trace for "<b>","</b>": "<b>" is pushed onto the empty stack, then "</b>" pairs with it
        // and is popped. The stack ends empty, so nothing is reported.
        for (int i = 0; i < allTokensList.Count; i++)
        {
            // First token to check or everything got closed
            if (openTokensStack.Count == 0)
            {
                if (AreOpenToken(allTokensList[i]))
                {
                    openTokensStack.Push(allTokensList[i]);
                }
                else
                {
                    // Got a "closed" Token
                    nonClosedOpened = true;
                    // A closing token that arrives while nothing is open ends the scan and counts
                    // as an error.
                    break;
                }
            }
            else
            {
                // Compare openTokenStack.peek() with allTokensList[i]
                // if they match -> remove last from pile allTokensList[i] can be discarded since it is closed
                // if they'r different -> Add to stack 
                if (AreTokensPared(openTokensStack.Peek(), allTokensList[i]))
                {
                    openTokensStack.Pop();
                }
                else
                {
                    // Any token that does not pair with the top of the stack is pushed, whether it
                    // opens or closes.
                    openTokensStack.Push(allTokensList[i]);
                }
            }
        }

        // There is a token opened but it is not closed
        if (openTokensStack.Count > 0 || nonClosedOpened)
        {
            reportList.Add("ERROR - " + currentKeyChecking + ", " + currentLanguageChecking + ": Tokens not closed correctly");
        }

        allTokensList.Clear();
    }

    private bool AreOpenToken(string token)
    {
        if (token[0] == '[')
        {
            return true;
        }

        if (token[0] == '<' && !(token[1] == '/'))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// "&lt;b&gt;" pairs only with "&lt;/b&gt;", and "[x]" pairs only with an identical "[x]".
    /// </summary>
    private bool AreTokensPared(string token1, string token2)
    {
        // Token1 is the openned one. [=token]
        if (token1[0] == '[')
        {
            // Return token1 - token2 values are the same
            return token1 == token2;
        }

        if (token1[0] == '<')
        {
            string tokenConverted = "</" + token1.Substring(1, token1.Length - 1);
            return token2 == tokenConverted;
        }

        return false;
    }

    private void DebugTokens()
    {
        string report = "Report:";
        Debug.Log(report);
        foreach (string str in reportList)
        {
            Debug.Log(str);
        }
    }

    private void AddNewTokenToList(string token)
    {
        allTokensList.Add(token);
    }

    private void InitAllVariables()
    {
        if (reportList == null)
        {
            reportList = new List<string>();
        }
        else
        {
            reportList.Clear();
        }

        if (allTokensList == null)
        {
            allTokensList = new List<string>();
        }
        else
        {
            allTokensList.Clear(); 
        }
        
    }
}
