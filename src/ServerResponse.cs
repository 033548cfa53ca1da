using System;
using System.IO;
using System.Text;

/// <summary>
/// The pinet server's answer: {"Code":0,"ReturnObject":{"Id":1,"FirstName":"..","LastName":".."}}
/// </summary>
public class ServerResponse
{
    /// <summary>
    /// Codes the server answers with.
    /// </summary>
    public enum ErrorCodes
    {
        Success = 0,
        NotActive = 1,
        EmailSent = 2,
        MissingField = 3,
        EmailAlreadyUsed = 4,
        WrongLogin = 5,
        UnknownEmail = 6
    }

    public int Code;
    public pi_user ReturnObject = new pi_user();

    /// <summary>
    /// Fills this response from the server's JSON.
    /// </summary>
    public void PINetDecodeData(Stream dataStream, Encoding dataEncoding)
    {
        if (dataStream != null)
        {
            try
            {
                string receive = new StreamReader(dataStream, dataEncoding).ReadToEnd();
                if (receive.Length > 0)
                {
                    PerfectJSON.DeserializeOverwrite(receive, this, JsonOptions.DEFAULT);
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.Log(ex.Message);
            }
        }
    }
}
