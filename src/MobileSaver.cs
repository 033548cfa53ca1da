using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System;

/// <summary>
/// Keeps a copy of the page's localStorage in a file, fed by messages sent with CODE_SAVER, and
/// seeds the page from it.
/// </summary>
public class MobileSaver : UnityEngine.MonoBehaviour
{
    private const string NUMBER_SUFFIX = "number_";
    private const string NULL_JS_ID = "#nullvaluevalmelixjs#";

    private InAppBrowserBridge m_bridge;
    Dictionary<string, byte[]> m_save;
    BinaryFormatter m_formatter;

    void Awake()
    {
        m_bridge = FindObjectOfType<InAppBrowserBridge>();
        m_formatter = new BinaryFormatter();
        // m_save is null until this runs. Init and every message handler depend on it.
        LoadSave(); // Load from specific path.
    }

    /// <summary>
    /// Path vers le cahier web.
    /// </summary>
    static string SavePath
    {
        // LoadSave creates this directory when the file is missing, so WriteSave can open the
        // file.
        get { return UnityEngine.Application.persistentDataPath + "/PritaDex/Save/LocalStorage.cfm"; }
    }

    /// <summary>
    /// Réception d'un message du code JS.
    /// </summary>
    public void OnCallbackJS(string message)
    {
        UnityEngine.Debug.Log("&&&&&&&&&&&&&&&&&&&&&&&&&& OnCallbackJS: message = "+message);
        // The split drops empty entries. A setItem with an empty value arrives as two parts, hence
        // the Length check. An empty key makes args[1] throw.
        string[] args = message.Split(new string[] { BrowserMobile.SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);

        if (args.Length == 0) return;

        switch (args[0])
        {
            case "setItem":
                SetItem(args[1], args.Length > 2 ? args[2] : string.Empty);
                break;
            case "removeItem":
                RemoveItem(args[1]);
                break;
            case "clear":
                Clear();
                break;
            default:
                break;
        }
    }

    public void Init(ref string code)
    {
        UpdatableInit(ref code);
    }

    /// <summary>
    /// Sauvegarde en cours d'utilisation.
    /// </summary>
    public void UpdatableInit(ref string code)
    {
        // Seeding runs before the override in the same script, so restoring saved keys does not
        // send each one straight back to Unity.
        InitWebStorageContent(ref code);
        OverrideWebStorageAPI(ref code);
    }

    /// <summary>
    /// Sauvegarde au démarrage.
    /// </summary>
    void InitWebStorageContent(ref string code)
    {
        foreach (string key in m_save.Keys)
        {
            // Key and saved value are both written as quoted, escaped JS string literals.
            code += "window.localStorage.setItem(" + ToJsString(key) + "," + GetFromSave(key) + "); ";
        }
    }

    /// <summary>
    /// Sauvegarde en cours d'utilisation.
    /// </summary>
    void OverrideWebStorageAPI(ref string code)
    {
        // Joins its arguments with SEPARATOR. For example, ('setItem', 'k', 'v') sends "setItem",
        // SEPARATOR, "k", SEPARATOR, "v" under CODE_SAVER.
        code += "window.__parseAndSend__ = function () { var msg = '';  for(var i in arguments) {if(msg!=='') msg+='" + BrowserMobile.SEPARATOR + "'; msg+=arguments[i];}  window.__cfCsSendToUnity__(" + BrowserMobile.CODE_SAVER + ", msg );  };";
        // Coherence entre Unity et JS, le setItem JS envoi le retour de la methode à Unity
        code += "window.__cfLocalStorageSetItem__ = window.Storage.prototype.setItem.bind(window.localStorage);";
        // The value sent back is read from storage after the write, so Unity keeps the string form
        // the browser stored.
        code += "window.Storage.prototype.setItem = function (k, v) {" +
                       "  console.info('###C value setted:');console.info(v);" +
                       "  window.__cfLocalStorageSetItem__(k,v);" +
                       "  window.__parseAndSend__('setItem', k, " + "window.localStorage.getItem(k));" +
                    "  };";

        code += "window.__cfLocalStorageRemoveItem__ = window.Storage.prototype.removeItem.bind(window.localStorage);";
        code += "window.Storage.prototype.removeItem = function (k) {" +
                       "  window.__cfLocalStorageRemoveItem__(k);" +
                       "  window.__parseAndSend__('removeItem', k);" +
                    "    };";

        code += "window.__cfLocalStorageClear__ = window.Storage.prototype.clear.bind(window.localStorage);";
        code += "window.Storage.prototype.clear = function () {" +
                       "  window.__cfLocalStorageClear__();" +
                       "  window.__parseAndSend__('clear');" +
                    "  };";
    }

    void trace(string s)
    {
        UnityEngine.Debug.Log( "> > >\n" + s + "\n> > >" );
    }

    /// <summary>
    /// Ajoute une entrée dans localStorage .
    /// </summary>
    void SetItem(string key, string value)
    {
        AddIntoSave(key, value);
        // The whole dictionary is rewritten to disk on every change.
        WriteSave();
    }

    /// <summary>
    /// Supprime toutes les valeurs du storage.
    /// </summary>
    void Clear()
    {
        m_save.Clear();
        WriteSave();
    }

    /// <summary>
    /// Supprime la valeur associée à la clé given.
    /// </summary>
    void RemoveItem(string key)
    {
        RemoveFromSave(key);
        WriteSave();
    }

    /// <summary>
    /// Ajoute une item dans l'entrée de la clé donnée.
    /// </summary>
    void AddIntoSave(string key, string value)
    {
        if (!m_save.ContainsKey(key))
        {
            m_save.Add(key, GetSerialized(value));
        }
        else
        {
            m_save[key] = GetSerialized(value);
        }
    }

    /// <summary>
    /// Retourne un string depuis un objet sauvegardé.
    /// </summary>
    string GetFromSave(string key)
    {
        if (m_save.ContainsKey(key))
        {
            object obj = GetDeserialized(m_save[key]);
            JsonString str;
            // The cast assumes a string, which is what SetItem always stores.
            str.value = (string)obj;
            string json = UnityEngine.JsonUtility.ToJson(str);
            // ToJson yields {"value":"..."}. Dropping the 9-character {"value": prefix and the
            // closing brace leaves a quoted literal, e.g. a"b becomes "a\"b".
            return json.Substring(9, json.Length - 10);
        }

        return null;
    }

    /// <summary>
    /// Retourne le texte donné sous forme de chaîne JS échappée.
    /// </summary>
    string ToJsString(string text)
    {
        JsonString str;
        str.value = text;
        string json = UnityEngine.JsonUtility.ToJson(str);
        return json.Substring(9, json.Length - 10);
    }

    void RemoveFromSave(string key)
    {
        m_save.Remove(key);
    }

    /// <summary>
    /// écrit le contenu souhaité dans le fichier de sauvegarde.
    /// (écrit un fichier contenant un dictionnaire de string (id clé, binarydata).
    /// </summary>
    void WriteSave()
    {
        // FileMode.Create truncates, so the file always holds exactly the current dictionary.
        using (FileStream fs = File.Open(SavePath, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            byte[] datas = GetDictSerialized(m_save);
            fs.Write(datas, 0, datas.Length);
            fs.Close();
        }
    }

    /// <summary>
    /// Charge une sauvegarde depuis un chemin donné.
    /// </summary>
    void LoadSave()
    {
        if (File.Exists(SavePath))
        {
            byte[] datas = File.ReadAllBytes(SavePath);
            object result = GetDictDeserialized(datas);
            if (result.GetType().Equals( typeof( Dictionary<string, byte[] >) ))
            {
                m_save = (Dictionary<string, byte[]>)result;
                return;
            }

            // A file of another type is logged and replaced by an empty save, which the next write
            // overwrites.
            UnityEngine.Debug.LogError("> > >\nSomething wrong appended, the save is invalid.\n> > >");
        }
        else
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SavePath));
        }

        m_save = new Dictionary<string, byte[]>();
    }

    string strdic( Dictionary<string, byte[]> d )
    {
        string s = string.Empty;
        foreach(string k in d.Keys)
        {
            s += k + " => " + strbytes(d[k]);
        }

        return s;
    }

    string strbytes( byte[] b)
    {
        string s = string.Empty;
        foreach(byte bi in b)
        {
            s += bi;
        }

        return s;
    }

    byte[] GetDictSerialized(Dictionary<string, byte[]> dict)
    {
        // On disk the save is a Hashtable from key to byte array, each array being a separately
        // serialized string. GetDictDeserialized expects exactly this layout, and DesktopSaver's
        // files use a different one.
        Hashtable table = new Hashtable(dict);
        return GetSerialized(table);
    }

    /// <summary>
    /// Convertit une hashtable en dictionaire depuis le buffer de byte donné.
    /// </summary>
    object GetDictDeserialized(byte[] buf)
    {
        MemoryStream ms = new MemoryStream(buf);
        Hashtable hs = (Hashtable)m_formatter.Deserialize(ms);
        Dictionary<string, byte[]> dic = new Dictionary<string, byte[]>();
        foreach(string k in hs.Keys)
        {
            dic.Add(k, (byte[])hs[k] );
        }

        return dic;
    }

    /// <summary>
    /// Retourne une version serializée sous forme de tableau de byte de l'objet donné.
    /// </summary>
    byte[] GetSerialized(object item)
    {
        MemoryStream ms = new MemoryStream();
        m_formatter.Serialize(ms, item);
        return ms.ToArray();
    }

    /// <summary>
    /// Retourne un deserialized depuis le tableau de byte donné.
    /// </summary>
    object GetDeserialized(byte[] buf)
    {
        MemoryStream ms = new MemoryStream(buf);
        return m_formatter.Deserialize(ms);
    }
}
