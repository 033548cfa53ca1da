using System;
using System.IO;
using System.Text;
using UnityEngine;


// It defines the structure of a Manual
public class pi_manual
{
    private int _id;
    private string _title = string.Empty;
    private string _schoolYear;
    private string _discipline;
    private string _date;
    private bool _downloadable;
    private int _downloadCount;
    private DateTime expiryDate;

    private readonly object _syncRoot = new object();

    public pi_manual()
    {

    }

    public int Id
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _id; } }
        set { using (TimedLock.Lock(_syncRoot)) { _id = value; } }
    }

    public string Title
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _title; } }
        set { using (TimedLock.Lock(_syncRoot)) { _title = value; } }
    }

    public string SchoolYear
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _schoolYear; } }
        set { using (TimedLock.Lock(_syncRoot)) { _schoolYear = value; } }
    }

    public string Discipline
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _discipline; } }
        set { using (TimedLock.Lock(_syncRoot)) { _discipline = value; } }
    }

    public string AccessExpirationDate
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _date; } }
        set { using (TimedLock.Lock(_syncRoot)) { _date = value; } }
    }

    public bool Downloadable
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _downloadable; } }
        set { using (TimedLock.Lock(_syncRoot)) { _downloadable = value; } }
    }

    public int DownloadCount
    {
        get { using (TimedLock.Lock(_syncRoot)) { return _downloadCount; } }
        set { using (TimedLock.Lock(_syncRoot)) { _downloadCount = value; } }
    }

    public static void PINetDecodeDataZip(System.IO.Stream dataStream, System.Text.Encoding dataEncoding,int manualId)
    {
        if (dataStream != null)
        {
            string zipPath = GameManager.Instance.TemporaryDataPath + "manuel_"+manualId.ToString()+".zip";

            try
            {
                byte[] data = new byte[dataStream.Length];
                dataStream.Read(data, 0, (int)dataStream.Length);
                File.WriteAllBytes(zipPath, data);

                MyUnzip.UnzipManual(zipPath, manualId);

            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
