using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

#region Manuals Structure

public class pi_manuals_list
{
    public int Page;
    public int Pages;
    public List<pi_manual>  Manuals;

    public static void PINetDecodeData(System.IO.Stream dataStream, System.Text.Encoding dataEncoding, List<pi_manual> manuals)
    {
        if (dataStream != null)
        {
            try
            {
                StreamReader s = new StreamReader(dataStream, dataEncoding);
                string receive = s.ReadToEnd();
                Debug.Log(receive);
                if (receive.Length > 0)
                {
                    pi_manuals_list list = new pi_manuals_list();
                    PerfectJSON.DeserializeOverwrite(receive, list, JsonOptions.DEFAULT);
                    foreach (pi_manual manual in list.Manuals)
                    {
                        manuals.Add(manual);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
    }
}

#endregion
