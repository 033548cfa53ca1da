// The static helpers and small classes, called directly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Raltevo.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each test gets a fresh Engine and its own folder under the temp path. Dispose resets the Engine
/// again and removes the folder.
/// </summary>
public class LibraryTests : IDisposable
{
    /// <summary>
    /// The "N" format gives 32 hex digits with no dashes, so each test instance has a folder of its
    /// own.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "pritadex-tests", Guid.NewGuid().ToString("N"));

    public LibraryTests()
    {
        Engine.Reset();
        Application.SetDataRoot(root);
    }

    public void Dispose()
    {
        Engine.Reset();
        // A test that never created root makes Delete throw DirectoryNotFoundException, which is
        // an IOException, so it is ignored here.
        try { Directory.Delete(root, true); } catch (IOException) { }
    }

    // ---- common ----
    [Fact]
    public void EncryptedPlayerPrefsRoundTrip()
    {
        common.SetString("user", "Zoé");
        Assert.Equal("Zoé", common.GetString("user"));
        Assert.True(common.HasKey("user"));
        Assert.False(PlayerPrefs.HasKey("user"));
        // The value is stored under the encrypted key, not the plain one, and is itself stored
        // encrypted.
        string stored = PlayerPrefs.GetString(common.Encrypt("user"));
        Assert.NotEqual("Zoé", stored);
        Assert.Equal("Zoé", common.Decrypt(stored));

        common.DeleteKey("user");
        Assert.False(common.HasKey("user"));
        // After DeleteKey, a missing string reads as "" and a missing int returns the given
        // default, 7.
        Assert.Equal("", common.GetString("user"));
        Assert.Equal(7, common.GetInt("count", 7));
        common.SetInt("count", 3);
        Assert.Equal(3, common.GetInt("count", 7));
    }

    static List<string[]> Csv(string text) { return common.parseCSV(Encoding.UTF8.GetBytes(text)); }

    [Fact]
    public void CsvReadsQuotesSeparatorsAndWritesBack()
    {
        // The first row ends with ';', yet it has three fields. Quoted fields can hold separators,
        // doubled quotes and newlines.
        List<string[]> rows = Csv("name;\"a;b\";\"say \"\"hi\"\"\";\r\nx;y;z;extra\r\n\"two\nlines\";2");
        Assert.Equal(new[] { "name", "a;b", "say \"hi\"" }, rows[0]); // the first row's width holds for all
        // The second row's fourth field is dropped to fit the first row's width.
        Assert.Equal(new[] { "x", "y", "z" }, rows[1]);
        // The third row is padded with "" to fit the first row's width.
        Assert.Equal(new[] { "two\nlines", "2", "" }, rows[2]);
        // A first line of "sep=," switches the separator to a comma and is not itself a row.
        Assert.Equal(new[] { new[] { "a;b", "c" } }, Csv("sep=,\n\"a;b\",c"));

        var table = new List<string[]> { new[] { "a;b", "say \"hi\"" }, new[] { "1", "2" } };
        // On writing, every field is quoted, quotes are doubled, fields are joined by ';' and each
        // row ends with CRLF.
        Assert.Equal("\"a;b\";\"say \"\"hi\"\"\"\r\n\"1\";\"2\"\r\n", Encoding.UTF8.GetString(common.parseCSV(table)));
        Assert.Equal(table, common.parseCSV(common.parseCSV(table)));
    }

    [Fact]
    public void JsonReadsThroughMiniJsonAndWritesStringsAndIntegers()
    {
        var read = common.parseJSON(Encoding.ASCII.GetBytes("{\"name\":\"Zoe\",\"age\":9}"));
        Assert.Equal("Zoe", read["name"]);
        // Numbers are read back as long, so 9 becomes 9L.
        Assert.Equal(9L, read["age"]);
        // Input that is not JSON gives an empty dictionary, not an error.
        Assert.Empty(common.parseJSON(Encoding.ASCII.GetBytes("not json")));

        var dict = new Dictionary<string, object> { { "name", "Zoe" }, { "age", 9 }, { "size", 1.5 }, { "", "x" } };
        byte[] written = common.parseJSON(dict);
        // Only strings and integers are written, so 1.5 and the empty key are dropped. The output
        // is indented by three spaces with " : " and CRLF line ends.
        Assert.Equal("{\r\n   \"name\" : \"Zoe\",\r\n   \"age\" : 9\r\n}\r\n", Encoding.ASCII.GetString(written));
        Assert.Equal(new object[] { "Zoe", 9L }, common.parseJSON(written).Values.Cast<object>());
        var note = new Dictionary<string, object> { { "note", "Zoé a dit \"oui\" \\ \r\n" } };
        // Quotes, a backslash, CR, LF and an accented letter survive a write and a read.
        Assert.Equal(note["note"], common.parseJSON(common.parseJSON(note))["note"]);
    }

    [Fact]
    public void DataFilesSaveAndLoad()
    {
        string dir = Path.Combine(root, "data", "sub");
        // The "sub" folder does not exist yet, and the save still succeeds.
        Assert.True(common.SaveDataFile(dir, "f.bin", new byte[] { 1, 2, 3 }));
        Assert.Equal(new byte[] { 1, 2, 3 }, common.LoadDataFile(dir, "f.bin"));
        Assert.Null(common.LoadDataFile(dir, "missing.bin"));
        // A missing file reads as null, and null data is refused with false.
        Assert.False(common.SaveDataFile(dir, "null.bin", null));
    }

    [Fact]
    public void FindInChildrenAndLoadLevel()
    {
        var top = new GameObject("Top");
        var middle = new GameObject("Middle");
        middle.transform.SetParent(top.transform);
        middle.SetActive(false);
        new GameObject("Deep").transform.SetParent(middle.transform);
        // The search finds an object two levels down under an inactive parent.
        Assert.Equal("Deep", top.FindInChildren("Deep").name);
        Assert.Null(top.FindInChildren("Nowhere"));

        var manager = new GameObject("ObjectManager");
        common.LoadLevel("Next Level");
        Assert.Equal("Next Level", SceneManager.GetActiveScene().name);
        Assert.Equal("Next Level", common.CurrentScene());
        Engine.RunFrame();
        // The object named ObjectManager is gone one frame after the level load, and Unity's ==
        // treats a destroyed object as null.
        Assert.True(manager == null);
    }

    // ---- pi_convert (French culture: decimal comma) ----
    [Fact]
    public void ConvertParsesAndFormats()
    {
        CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        // fr-FR uses a decimal comma, so the expected strings below use commas. The old culture is
        // put back in finally.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            var convert = new pi_convert();
            float f; int i; bool b; DateTime d; string s;
            // Before any parse, 1234.5 in price form is rounded to "1235".
            Assert.Equal("1235", convert.ToString(1234.5f, true));
            // A point and a space separator are both accepted, and the result is formatted back as
            // " 1 234,5".
            Assert.Equal(" 1 234,5", convert.TryParse("1 234.5", out f, true));
            Assert.Equal(1234.5f, f);
            Assert.Equal("  2,25", convert.TryParse("2,25", out f, true)); // the price format grows to 2 decimals
            Assert.Equal("  3,10", convert.TryParse("3.1", out f, true)); // and never shrinks
            convert.reinit_price_decimal_format();
            // After reinit_price_decimal_format, the same value prints as " 1 235".
            Assert.Equal(" 1 235", convert.ToString(1234.5f, true));

            Assert.Equal("2,5", convert.ToString(2.5f));
            Assert.Equal("2,5", convert.ToString(2.5f, 3, true));
            // With 2 decimals and trimming, 2f prints as "2", and 2.5f with 3 decimals as "2,5".
            Assert.Equal("2", convert.ToString(2f, 2, true));

            Assert.Equal("1024", convert.TryParse("1 024", out i));
            // "12,5" is not an int, so the result is "0".
            Assert.Equal("0", convert.TryParse("12,5", out i));
            Assert.Equal("", convert.TryParse("Oui", out b));
            Assert.True(b);
            convert.TryParse("non", out b);
            Assert.False(b);
            Assert.Equal("25/12/2014 08:30:00", convert.TryParse("25/12/2014 08:30:00", out d));
            Assert.Equal(new DateTime(2014, 12, 25, 8, 30, 0), d);
            // A date that fails to parse gives this placeholder, and a null string gives "".
            Assert.Equal("../../....", convert.TryParse("bad", out d));
            Assert.Equal("", convert.TryParse(null, out s));
        }
        finally { Thread.CurrentThread.CurrentCulture = culture; }
    }

    // ---- EasySerializer ----
    [Fact]
    public void SerializerRoundTripsThroughAFile()
    {
        string file = Path.Combine(root, "pref.bin");
        Directory.CreateDirectory(root);
        EasySerializer.SerializeObjectToFile(new pi_prefuser { Mute = true, Lang = "EN", LastLogin = "zoe" }, file);
        var back = (pi_prefuser)EasySerializer.DeserializeObjectFromFile(file);
        // VirtualKeyboard is never set, yet it comes back true.
        Assert.Equal(new object[] { true, "EN", "zoe", true }, new object[] { back.Mute, back.Lang, back.LastLogin, back.VirtualKeyboard });
        // A missing file gives null.
        Assert.Null(EasySerializer.DeserializeObjectFromFile(Path.Combine(root, "missing.bin")));
    }

    // ---- Raltevo ----
    [Fact]
    public void OrderByOrdinalPutsUpperCaseFirstAndKeepsCaseTiesInOrder()
    {
        string[] words = { "b", "a", "Z", "B" };
        // Ordinal order puts capitals first. Descending happens to give the input order back.
        Assert.Equal(new[] { "B", "Z", "a", "b" }, words.OrderByOrdinal(w => w));
        Assert.Equal(new[] { "b", "a", "Z", "B" }, words.OrderByOrdinalDescending(w => w));
        // With the ignore-case flag, "b" and "B" tie and keep their input order, in both
        // directions.
        Assert.Equal(new[] { "a", "b", "B", "Z" }, words.OrderByOrdinal(w => w, true));
        Assert.Equal(new[] { "Z", "b", "B", "a" }, words.OrderByOrdinalDescending(w => w, true));
    }

    // ---- pi_config ----
    [Fact]
    public void ConfigLoadsFromItsFileAndCreatesItOnFirstRun()
    {
        string file = Path.Combine(Application.persistentDataPath, "appdata", "settings.json");
        var config = new pi_config("settings");
        // With no file, LoadConfig returns false and creates appdata/settings.json.
        Assert.False(config.LoadConfig());
        Assert.True(File.Exists(file));

        File.WriteAllText(file, "{\"Web\":{\"MainUrl\":\"http://host/\"},\"Pref\":{\"Lang\":\"EN\"}}");
        config = new pi_config("settings");
        Assert.True(config.LoadConfig());
        Assert.Equal("http://host/", config.Web.MainUrl);
        Assert.Equal("EN", config.Pref.Lang);
        // Loading writes the whole config back, including fields absent from the file.
        Assert.Contains("VirtualKeyboard", File.ReadAllText(file)); // written back whole

        config.Pref.LastLogin = "zoe";
        config.SaveConfig();
        var again = new pi_config("settings");
        again.LoadConfig();
        // A new instance reads back what SaveConfig stored.
        Assert.Equal("zoe", again.Pref.LastLogin);
    }
}
