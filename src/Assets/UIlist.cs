/*
 * Runs a simpler schedule from listconfig.txt. Each four-line entry gives a label, a URL and a
 * start time; these are shown as two text lists, and each URL is requested once whenever the
 * 12-hour clock text equals its start time. CountLines must run before OpenList, because the
 * arrays OpenList fills are sized from numcommands.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class UIlist : MonoBehaviour
{
    public Canvas menu;
    WWW www;
    private string[] labels;
    private string[] httpurl;
    private string[] startTime;
    private string[] configfile;
    private bool readfile;
    private bool triggered;
    private bool clock;
    private string currentTime;
    private int numcommands;
    
    private string displaylist;
    private string displaytime;

    void Start()
    {
        CountLines("listconfig.txt");
        labels = new string[numcommands];
        httpurl = new string[numcommands];
        startTime = new string[numcommands];
        // Holds at most 4096 lines; a longer file throws in OpenList.
        configfile = new string[4096];
        triggered = true;
        clock = true;
        currentTime = System.DateTime.Now.ToString("hh:mm:ss tt");
        
        OpenList("listconfig.txt");
        // Builds one line per entry: labels go to the "List" text, and start time plus URL go to
        // the "Time" text.
        for (int i = 0; i<numcommands;i++)
        {
            displaylist = displaylist + labels[i] + System.Environment.NewLine;
            displaytime = displaytime + startTime[i] + " " + httpurl[i] + System.Environment.NewLine;


        }
       GameObject.Find("List").GetComponent<Text>().text = displaylist;
        GameObject.Find("Time").GetComponent<Text>().text = displaytime;
    }
    void Update()
    {
        GameObject.Find("Clock").GetComponent<Text>().text = System.DateTime.Now.ToString("hh:mm:ss tt");
        
        // Same once-per-second gate as in UI: the start-time loop runs only when the seconds text
        // has changed.
        if (currentTime != System.DateTime.Now.ToString("hh:mm:ss tt"))
        {
            clock = true;
            Debug.Log("clock = true");
        }
        if (clock)
        {
            for (int i =0;i<numcommands;i++)
            {
                if (System.DateTime.Now.ToString("hh:mm:ss tt") == startTime[i])
                {
                    Debug.Log("start");
                    StartCoroutine(openurl(httpurl[i]));
                }

            }
            clock = false;
            currentTime = System.DateTime.Now.ToString("hh:mm:ss tt");
        }
    }
    /// <summary>
    /// Sends one request and waits for it; the response and any error are not read.
    /// </summary>
    IEnumerator openurl(string urltoget)
    {
        
        WWW www = new WWW(urltoget); 
        yield return www;
    }
    private void CountLines(string path)
    {
       
        StreamReader reader = new StreamReader(path);
        string line = string.Empty;
        int rowcounter = 0;
        while ((line = reader.ReadLine()) != null)
        {
           
            rowcounter = (rowcounter + 1);
        }
        // Integer division drops a remainder, so 10 lines give 2 entries.
        numcommands = rowcounter / 4;
        Debug.Log(numcommands);
        reader.Close();
    }
    private void OpenList(string path)
    {
        
        StreamReader reader = new StreamReader(path);
        string line = string.Empty;
        int rowcounter = 0;
       

        while ((line = reader.ReadLine()) != null)
        {
            configfile[rowcounter] = line;
           
            rowcounter = (rowcounter + 1);
        }
        reader.Close();
        for (int i = 0; i <numcommands; i++)
        {
            labels[i] = configfile[4 + i * 4];
            httpurl[i] = configfile[5 + i * 4];
            startTime[i] = configfile[6 + i * 4];
        }
    }
    /// <summary>
    /// ButtonPress1 to ButtonPress3 request the URLs of entries 0 to 2; fewer loaded entries make
    /// these throw.
    /// </summary>
    public void ButtonPress1()
    {
        StartCoroutine(openurl(httpurl[0]));
    }
    public void ButtonPress2()
    {
        StartCoroutine(openurl(httpurl[1]));
    }
    public void ButtonPress3()
    {
        StartCoroutine(openurl(httpurl[2]));
    }
    /// <summary>
    /// Opens the product information page in the system's default browser.
    /// </summary>
    public void InfoLink()
    {
        Application.OpenURL("http://www.producer.example/httpmatrix.htm");
    }

}
