/*
 * Collects a machine fingerprint at startup into the static hardwareInfo, which NetManager.Login
 * reads when it builds its request. Awake runs several wmic queries through cmd.exe one after
 * another and trims each result. It also starts a coroutine that fills in the public IP later from
 * a web request, so sIP stays null until that response arrives, or for good if the request fails.
 * RunCmd drops the header line of the output and joins the remaining non-empty lines with '#'.
 */
using BelnoTia.Common.DEncrypt;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;

public class HardwareMgr : MonoBehaviour
{
    public static HardwareInfo hardwareInfo;

    void Awake()
    {
        hardwareInfo = new HardwareInfo();
        // Each query blocks Awake until its child process has finished. A query that throws is
        // stored as "unknow".
        hardwareInfo.sCPU = RunCmd("wmic cpu get processorid").Trim();
        hardwareInfo.sMainBoard = RunCmd("wmic baseboard get serialnumber").Trim();
        hardwareInfo.sDiscreteGraphics = RunCmd("wmic path Win32_VideoController get Caption").Trim();
        hardwareInfo.sHardDisk = RunCmd("wmic diskdrive where InterfaceType='ide' get SerialNumber").Trim();
        hardwareInfo.sMac = RunCmd("wmic nicconfig get macaddress").Trim();
        hardwareInfo.sMemoryDisk = RunCmd("wmic memorychip get serialnumber").Trim();
        StartCoroutine(GetIp());
        hardwareInfo.sOperateSystem = RunCmd("wmic os get Caption, CSDVersion, OSArchitecture").Trim();
    }

    IEnumerator GetIp()
    {
        string url = "http://icanhazip.com/";
        WWW w = new WWW(url);
        yield return w;
        // On a request error sIP is left untouched. A reply of 50 or more characters is not taken
        // as an address and is stored as empty.
        if (w.isDone && w.error == null)
        {
            string str = w.text.Replace('\n', ' ').Trim();
            if (str.Length < 50)
            {
                hardwareInfo.sIP = str;
            }
            else
            {
                hardwareInfo.sIP = string.Empty;
            }
        }
    }

    string RunCmd(string command)
    {
        try
        {
            Process pc = new Process();
            pc.StartInfo.FileName = "cmd.exe";
            pc.StartInfo.Arguments = "/c " + command;
            pc.StartInfo.UseShellExecute = false;
            pc.StartInfo.RedirectStandardInput = true;
            pc.StartInfo.RedirectStandardOutput = true;
            pc.StartInfo.RedirectStandardError = true;
            pc.StartInfo.CreateNoWindow = true;
            pc.StartInfo.StandardOutputEncoding = Encoding.Default;
            pc.Start();
            StreamReader reader = pc.StandardOutput;
            string str = string.Empty;
            // The first line read is the column header, and the nIndex flag skips it. Because
            // EndOfStream is tested before the held line is appended, the last line read is never
            // added. For example, "ProcessorId", "ABC", "" gives "ABC#".
            string line = reader.ReadLine();
            int nIndex = 0;
            while (!reader.EndOfStream)
            {
                if (nIndex == 0)
                {
                    nIndex = 1;
                    line = reader.ReadLine();
                    continue;
                }
                if (string.IsNullOrEmpty(line.Trim()))
                {
                    line = reader.ReadLine();
                    continue;
                }
                str += line.Trim();
                str += "#";
                line = reader.ReadLine();
            }
            pc.WaitForExit();
            pc.Close();
            // This strips the trailing '#', so "A#B#" becomes "A#B". When no value line was kept,
            // str is empty, Substring throws, and the catch returns "unknow".
            return str.Substring(0, str.Length - 1);
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.Log(ex.Message);
            return "unknow";
        }
    }
}

/// <summary>
/// Plain holder filled by HardwareMgr.Awake. Entries with several values, such as one per network
/// card, arrive joined with '#'.
/// </summary>
public class HardwareInfo
{
    public string sCPU;
    public string sMainBoard;
    public string sDiscreteGraphics;
    public string sHardDisk;
    public string sMac;
    public string sMemoryDisk;
    public string sIP;
    public string sOperateSystem;
}
