using UnityEngine;
using System;
using System.Collections.Generic;
using ZenFulcrum.EmbeddedBrowser;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace PritaDex
{ 

    /// <summary>
    /// Sauvegarde les données locales du navigateur (dans un cahier or manuel).
    /// C'est la classe qui permet de sauvegarder les données dans le navigateur de l'ordinateur.
    /// Gère la sauvegardes des données saisies par le joueur (de manière permantennte ou temporaire).
    /// </summary>
    public class DesktopSaver : MonoBehaviour
    {
        private const string NUMBER_SUFFIX = "number_";
        private const string NULL_JS_ID = "#nullvaluevalmelixjs#";

        /// <summary>
        /// Chemin de sauvegarde permanente.
        /// </summary>
        private string mPermanentStoragePath;
        public string PermanentStoragePath
        {
            get { return mPermanentStoragePath; }
        }

        /// <summary>
        /// Chemin de sauvegarde temporaire.
        /// </summary>
        private string mTemporaryStoragePath;
        public string TemporaryStoragePath
        {
            get { return mTemporaryStoragePath; }
        }

        /// <summary>
        /// Contient les infos du navigateur.
        /// Permet de dire au navigateur d'exécuter du code JS.
        /// </summary>
        Browser m_browser;

        /// <summary>
        /// Formateur binaire.
        /// Permet de convertir un objet en tableau de byte (sérialisation).
        /// </summary>
        BinaryFormatter  m_formatter;

        /// <summary>
        /// Chemin de sauvegarde en cours.
        /// Permet de sauvegarder les données à l'endroit voulu.
        /// </summary>
        private string mSavePath = "Save.cfm";

        /// <summary>
        /// Suffixe du path pour la sauvegarde permanente.
        /// </summary>
        private string savePathSuffixPermanent = "HTML_Local_Storage.cfm";

        /// <summary>
        /// Suffixe du path pour la sauvegarde temporaire.
        /// </summary>
        private string savePathSuffixTemp = "HTML_Local_Storage_Temp.cfm";

        /// <summary>
        /// Conteneur temporaire pour l'accès aux  données sauvegardées
        /// </summary>
        Dictionary<string, byte[]> m_save = new Dictionary<string, byte[]>();

        private void Awake()
        {
            m_browser = FindObjectOfType<Browser>();
            m_formatter = new BinaryFormatter();
            m_browser.onLoad += OnLoad;
            // LocalUserPath is joined without a separator, so it must end with one for the files
            // to land inside that folder.
            mPermanentStoragePath = SaveManager.Instance.LocalUserPath + savePathSuffixPermanent;
            mTemporaryStoragePath = SaveManager.Instance.LocalUserPath + savePathSuffixTemp;
        }

        private void Start()
        {
            // Manuals write to the temporary file, so their entries stay apart until
            // CopyFromTempSave merges them.
            if (Section.CurrentSection.Equals("Manuals"))
            {
                SetStoragePath(mTemporaryStoragePath);
            }
            else
            {
                SetStoragePath(mPermanentStoragePath);
            }

            // m_save starts as an empty dictionary, so a page seeded before this line gets no
            // saved keys.
            m_save = LoadSave(mSavePath);
        }

        /// <summary>
        /// Permet de sauvegarder dans un endroit spécifique.
        /// </summary>
        public void SetStoragePath(string savePath)
        {
            mSavePath = savePath;
        }

        /// <summary>
        /// Supprime le contenu de la sauvegarde.
        /// La sauvegarde revient au chemin de base.
        /// </summary>
        public void ClearHTMLStorage()
        {
            Debug.Log("Clearing Storage...");

            // Suppression depuis le navigateur (JS).
            m_browser.EvalJS("window.localStorage.clear();", "scripted command").Done();

            // When the page has the override, its clear already calls __cfOnClear__ and so Clear.
            // This direct call empties the file either way.
            Clear(); // Suppression depuis le fichier de sauvegarde.

            Debug.Log("Storage Cleared.");
        }

        /// <summary>
        /// Copie le contenu de la sauvegarde temporaire dans la sauvegarde permanente.
        /// </summary>
        public void CopyFromTempSave()
        {
            // Lit la sauvegarde permanente.
            SetStoragePath(PermanentStoragePath);
            // From here the current path is the permanent file, so AddIntoSave and WriteSave below
            // target it.
            m_save = LoadSave(PermanentStoragePath);

            // Lit la sauvegarde temporaire.
            Dictionary <string, byte[]> tempSave = LoadSave(TemporaryStoragePath);

            // Ajoute le contenu de la sauvegarde temporaire dans la sauvegarde permanente.
            foreach (string key in tempSave.Keys)
            {
                // Temporary values replace permanent ones with the same key. Non-string entries
                // are copied as empty strings.
                AddIntoSave(key, GetStringFromSave(tempSave, key));
            }

            WriteSave(m_save);

            // Supprime le contenu de la sauvegarde temporaire.
            SetStoragePath(TemporaryStoragePath);
            // The path is switched to the temporary file first, so this empties the temporary file
            // and not the permanent one just written. Afterwards m_save is empty and the current
            // path stays temporary.
            ClearHTMLStorage();
        }

        /// <summary>
        /// Callback quand la page an chager du navigateur.
        /// </summary>
        void OnLoad(JSONNode node)
        {
            // Each new page starts without the overrides, so they are rebuilt on every load.
            StartCoroutine(Init());
        }

        /// <summary>
        /// Initialise le local storage.
        /// </summary>
        System.Collections.IEnumerator Init()
        {
            string jsInstructions = string.Empty;
            // Seeding precedes the override in the same script. The clear and setItem calls it
            // contains therefore do not reach Unity and cannot wipe or rewrite the save.
            InitWebStorageContent(ref jsInstructions);
            OverrideWebStorageAPI(ref jsInstructions, SetItem, RemoveItemFromCurrentSave, Clear);
            ExecuteJsCode(ref jsInstructions, OnStorageOverrided);

            yield break;
        }

        /// <summary>
        /// Sauvegarde au démarrage.
        /// </summary>
        void InitWebStorageContent(ref string code)
        {
            // The page storage is emptied first so it holds exactly the saved keys.
            code += "window.localStorage.clear();";
            foreach (string key in m_save.Keys)
            {
                code += "window.localStorage.setItem(" + new JSONNode(key).AsJSON + "," + (string)GetFromSave(m_save, key) + "); ";
            }
        }

        /// <summary>
        /// Sauvegarde en cours d'utilisation.
        /// </summary>
        void OverrideWebStorageAPI(ref string code, Action<string, JSONNode> setItem, Action<string> removeItem, Action clear)
        {
            //Enregistre les fonctions appelable par le code JS pour dire à Unity la valeur du storage a modifier.
            // Le setItem du JS est overridé et appelle ses homologues du JS sous la forme des fonctions déclarées plus bas.
            // Le but est d'avoir l'accès au code Unity et d'appeler les fonctions d'écriture de Unity plutôt que celle du web.
            m_browser.RegisterFunction("__cfOnItemSetted__", delegate (JSONNode args) { setItem((string)args[0], args[1]); });
            m_browser.RegisterFunction("__cfOnRemoveItem__", delegate (JSONNode args) { removeItem( (string)args[0]); });
            m_browser.RegisterFunction("__cfOnClear__", delegate (JSONNode args) { clear(); });

            // Coherence entre Unity et JS, le setItem JS envoi le retour de la methode à Unity
            code += "window.__cfLocalStorageSetItem__ = window.Storage.prototype.setItem.bind(window.localStorage);";
            // getItem after the write sends the value as the browser stored it, always a string,
            // so AddIntoSave records strings.
            code += "window.Storage.prototype.setItem = function (k, v) {" +
                           "  window.__cfLocalStorageSetItem__(k,v);" +
                           "  __cfOnItemSetted__(k," + "window.localStorage.getItem(k));" +
                           "   console.log('web setting');" +
                        "   };";

            code += "window.__cfLocalStorageRemoveItem__ = window.Storage.prototype.removeItem.bind(window.localStorage);";
            code += "window.Storage.prototype.removeItem = function (k) {" +
                           "  window.__cfLocalStorageRemoveItem__(k);" +
                           "  __cfOnRemoveItem__(k);" +
                           "   console.log('web removing');" +
                        "   };";

            code += "window.__cfLocalStorageClear__ = window.Storage.prototype.clear.bind(window.localStorage);";
            code += "window.Storage.prototype.clear = function () {" +
                           "  window.__cfLocalStorageClear__();" +
                           "  __cfOnClear__();" +
                           "  console.log('web clearing');" +
                        "  };";
        }

        /// <summary>
        /// Envoi du code JS.
        /// </summary>
        void ExecuteJsCode(ref string jsCode, Action callback)
        {
            // The callback runs only once evaluation resolves. The buffer is cleared at once
            // because EvalJS already has the script.
            m_browser.EvalJS(jsCode, "scripted command").Then(node => { callback(); });
            jsCode = string.Empty;
        }
        
        void OnStorageOverrided()
        {
        }

        /// <summary>
        /// Ajoute une entrée dans localStorage .
        /// </summary>
        void SetItem(string key, JSONNode value)
        {
            AddIntoSave(key, value);
            WriteSave(m_save);
        }

        /// <summary>
        /// Retourne une sauvegarde depuis la clé.
        /// Convertit un string double ou un bool en valeur Json utilisable.
        /// </summary>
        JSONNode GetItem(string key)
        {
            if (GetFromSave(m_save, key).Type == JSONNode.NodeType.String && GetFromSave(m_save, key).Value.ToString().IndexOf(NUMBER_SUFFIX) != -1)
            {
                // Assumes NUMBER_SUFFIX starts the string, e.g. "number_42" gives "42".
                return (GetFromSave(m_save, key).Value.ToString()).Substring(NUMBER_SUFFIX.Length, GetFromSave(m_save, key).Value.ToString().Length - NUMBER_SUFFIX.Length);
            }

            return GetFromSave(m_save, key).AsJSON;
        }

        /// <summary>
        /// Supprime toutes les valeurs du storage.
        /// </summary>
        void Clear()
        {
            m_save.Clear();
            WriteSave(m_save);
        }

        /// <summary>
        /// Supprime la valeur associée à la clé dans la sauvegarde en cours (removeItem de la page).
        /// </summary>
        void RemoveItemFromCurrentSave(string key)
        {
            m_save.Remove(key);
            WriteSave(m_save);
        }

        /// <summary>
        /// Supprime la valeur associée à la clé given.
        /// </summary>
        public void RemoveItem(string key)
        {
            // Removal from outside the page always acts on the permanent file, reloaded from disk
            // first, and leaves it as the current path.
            SetStoragePath(mPermanentStoragePath);
            m_save = LoadSave(mPermanentStoragePath);
            RemoveItemFromCurrentSave(key);
        }

        /// <summary>
        /// Ajoute une item dans l'entrée de la clé donnée.
        /// </summary>
        void AddIntoSave(string key, JSONNode value)
        {
            if (!m_save.ContainsKey(key))
            {
                // Only value.Value is serialized, so the JSON node type is not kept.
                m_save.Add(key, GetSerialized(value.Value));
            }
            else
            {
                m_save[key] = GetSerialized(value.Value);
            }
        }

        /// <summary>
        /// Retourne un JSONNode depuis un string.
        /// </summary>
        JSONNode GetFromSave(Dictionary<string, byte[]> saveFile, string key)
        {
            if (saveFile.ContainsKey(key))
            {
                // On doit transmettre un JSONNode d'une certaine valeur, que si la class d'en dessous,
                // 'JSONNode' est statique. On fais donc une verification mannuelle du type puis on convertit.
                object obj = GetDeserialized(saveFile[key]);
                // Types are compared exactly. String, bool and double are rebuilt, and anything
                // else becomes a JSON null. A missing key returns null itself.
                if (obj.GetType().Equals(typeof(string)))
                {
                    string value = (string)obj;
                    return new JSONNode(value).AsJSON;
                }
                if (obj.GetType().Equals(typeof(bool)))
                {
                    return new JSONNode((bool)obj);
                }
                else if (obj.GetType().Equals(typeof(double)))
                {
                    return new JSONNode((double)obj);
                }

                return new JSONNode(JSONNode.NodeType.Null); // null value
            }

            return null;
        }

        /// <summary>
        /// retourne un string depuis un objet sauvegardé.
        /// </summary>
        string GetStringFromSave(Dictionary<string, byte[]> saveFile, string key)
        {
            if (saveFile.ContainsKey(key))
            {
                object obj = GetDeserialized(saveFile[key]);
                if (obj.GetType().Equals(typeof(string)))
                {
                    return (string)obj;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// écrit le contenu souhaité dans le fichier de sauvegarde.
        /// </summary>
        void WriteSave(Dictionary<string, byte[]> saveFile)
        {
            // Writes to the current path, truncating it. The Dictionary itself is serialized here,
            // not a Hashtable as in MobileSaver.
            using (FileStream fs = File.Open(mSavePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                byte[] datas = GetSerialized(saveFile);
                fs.Write(datas, 0, datas.Length);
                fs.Close();
            }
        }

        /// <summary>
        /// Charge une sauvegarde depuis un chemin donné.
        /// </summary>
        Dictionary<string, byte[]> LoadSave(string savePath)
        {
            if (File.Exists(savePath))
            {
                byte[] datas = File.ReadAllBytes(savePath);
                // A corrupt file makes Deserialize throw here. Only a readable file of another
                // type is logged and replaced by an empty save.
                object result = GetDeserialized(datas);
                if (result.GetType().Equals(typeof(Dictionary<string, byte[]>)))
                {
                    return (Dictionary<string, byte[]>)result;
                }

                print("Something wrong appended, the save is invalid.");
            }
            else
            {
                // Creating the folder lets a later WriteSave open the file.
                Directory.CreateDirectory(Path.GetDirectoryName(savePath));
            }

            return new Dictionary<string, byte[]>();
        }

        /// <summary>
        /// Retourne une version serializée sous forme de tableau de byte de l'objet donné.
        /// </summary>
        byte[] GetSerialized(object item)
        {
            MemoryStream ms = new MemoryStream(); 
            m_formatter.Serialize(ms,item);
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
}
