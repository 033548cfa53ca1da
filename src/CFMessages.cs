/*
 * Looks texts up by enum name or by server code from two dictionaries that are filled together on
 * the first lookup. Both getters load first, so the call order never matters. A missing name falls
 * back to the enum's own name; a missing code falls back to the SERVER_UNKNOWN row, then to the
 * code's digits.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The app's French texts, read from StreamingAssets/appdata/messages.csv (Name;Code;Texte).
/// Rows with a Code give the text for that server code.
/// </summary>
public class CFMessages : Singleton<CFMessages>
{
    private const string FILE_NAME = "messages.csv";
    /// <summary>
    /// Row name whose text is used for any code that has no row of its own.
    /// </summary>
    private const string UNKNOWN_CODE_NAME = "SERVER_UNKNOWN";

    public enum CodeNameEnum
    {
        BUTTON_BACK,
        BUTTON_DISCONNECT,
        BUTTON_HOME,
        BUTTON_IMPORT_DESKTOP,
        BUTTON_IMPORT_DROPBOX,
        BUTTON_QUIT,
        CONTACT_2,
        ERROR_CONNECTING_TO_SERVER,
        FORM_INVALID,
        LOGIN_FAIL,
        POPUP_DELETE_EXERCISE,
        POPUP_DELETE_EXERCISES_MULTIPLE,
        POPUP_DELETE_MANUAL,
        POPUP_EXISTS_IN_EXERCISES,
        POPUP_EXISTS_IN_WORKBOOK,
        POPUP_RELOG,
        POPUP_SUGGEST_EXERCISE_RESET,
        SECTION_EXERCISES_EMPTY,
        SECTION_MANUALS_EMPTY,
        TITLE_CREATE_ACC,
        TITLE_RESET
    }

    /// <summary>
    /// Both stay null until LoadMessages runs.
    /// </summary>
    private Dictionary<string, string> messagesByName;
    private Dictionary<int, string> messagesByCode;

    public string GetMessageByCodeName(CodeNameEnum codeName)
    {
        LoadMessages();
        string message;
        // When the file has no TITLE_RESET row, this returns "TITLE_RESET".
        return messagesByName.TryGetValue(codeName.ToString(), out message) ? message : codeName.ToString();
    }

    /// <summary>
    /// The text for a server code, or a generic one for an unknown code.
    /// </summary>
    public string GetMessageByCodeNumber(int code)
    {
        LoadMessages();
        string message;
        if (messagesByCode.TryGetValue(code, out message) || messagesByName.TryGetValue(UNKNOWN_CODE_NAME, out message))
        {
            return message;
        }
        // Code 404 with neither a 404 row nor a SERVER_UNKNOWN row returns "404".
        return code.ToString();
    }

    /// <summary>
    /// Reads the file once, skipping its header row.
    /// </summary>
    private void LoadMessages()
    {
        // Only messagesByName is checked, because both dictionaries are created together.
        if (messagesByName != null)
        {
            return;
        }
        messagesByName = new Dictionary<string, string>();
        messagesByCode = new Dictionary<int, string>();
        List<string[]> rows = common.parseCSV(common.LoadDataFile(Application.streamingAssetsPath + "/appdata", FILE_NAME));
        // Starts at 1 to skip the header row.
        for (int i = 1; i < rows.Count; i++)
        {
            string[] row = rows[i];
            if (row.Length < 3)
            {
                continue;
            }
            // The indexer overwrites, so a later row with the same name or code wins.
            messagesByName[row[0]] = row[2];
            int code;
            // Rows whose Code cell is empty or not an integer go only into the by-name table.
            if (int.TryParse(row[1], out code))
            {
                messagesByCode[code] = row[2];
            }
        }
    }
}
