/*
 * Reads a line-based config file into per-button arrays, spawns one prefab button per "Button"
 * record, and runs each button's list of HTTP requests in order. A run starts when a button is
 * pressed, at startup, or when the clock text matches a configured start or end time.
 * GetbuttonCount has to run before OpenList, because the arrays OpenList fills are sized from its
 * count; Refresh repeats that order after destroying the old buttons. Every run goes through the
 * openurl coroutine, which writes each URL and its error text into the LogText object. Start also
 * reads saved PlayerPrefs keys to decide demo status and a 15-day expiry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

public class UI : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake only while it is null, so a second UI instance leaves it pointing at the
    /// first.
    /// </summary>
    public static UI instance = null;     
    public Canvas menu;
    public Canvas settingsPanel;
    WWW www;
    private string[] type;
    private int[] commandnum;
    /// <summary>
    /// Indexed as [button, command]; each button can hold up to maxCommands URLs.
    /// </summary>
    private string[,] httpurl;
    private string[] buttonname;
    private string[] imagesNames;
    /// <summary>
    /// Per-command pause in milliseconds, taken after that command's request completes; openurl
    /// divides it by 1000 to get seconds.
    /// </summary>
    private int[,] delay;
    private const int maxCommands = 500; // a command takes two of the 1000 config lines
    private string[] startTime;
    private string[] endTime;
    private string configfile;
    /// <summary>
    /// One file line per row, always in column 0; a file longer than 1000 lines overflows the rows
    /// and throws in OpenList.
    /// </summary>
    private string[,] configfields;
    private bool readfile;
    private bool triggered;
    /// <summary>
    /// clock and dayclock are set when the formatted time text changes, so the schedule loops in
    /// Update run once per new second rather than every frame.
    /// </summary>
    private bool clock;
    private bool dayclock;
    private string currentTime;
    private string currentDateTime;
    private string debugstring;
    /// <summary>
    /// OpenList only adds to this, so Refresh resets it to zero before reloading.
    /// </summary>
    private int totalbuttons;
    private bool demo;
    
    /// <summary>
    /// Relative to the current working directory; ChangeDefaultPath replaces it and reloads.
    /// </summary>
    private string defaultPath ="defaultconfig.txt";
    [Header("UI Refrences")]
    [SerializeField]
    private Text clockText;
    [SerializeField]
    private GameObject buttonPrefab;
    [SerializeField]
    private Transform buttonsSpawnHolder;
    private int numberOfButtonsCount = 0;
    /// <summary>
    /// Position in this list equals the button index used by the arrays and the holder's id.
    /// </summary>
    List<ButtonUiHolder> buttonHolders = new List<ButtonUiHolder>();
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }
    void Start()
    { 
        #region Declarations
        // Counted before anything else because every per-button array below is sized from this
        // value.
        numberOfButtonsCount = GetbuttonCount(defaultPath); 
        Debug.Log("Button Count = " + numberOfButtonsCount);
        type = new string[numberOfButtonsCount];
        commandnum = new int[numberOfButtonsCount];
        httpurl = new string[numberOfButtonsCount, maxCommands];
        buttonname = new string[numberOfButtonsCount];
        imagesNames = new string[numberOfButtonsCount];
        startTime = new string[numberOfButtonsCount];
        delay = new int[numberOfButtonsCount, maxCommands];
        endTime = new string[numberOfButtonsCount];
        configfields = new string[1000, 100];
        triggered = true;
        clock = true;
        demo = true;
        currentTime = System.DateTime.Now.ToString("hh:mm:ss tt");
        currentDateTime = System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
        OpenList(defaultPath);
        #endregion
        //Check for registration
        if (PlayerPrefs.GetString("set") == "01AF649B32") { //if registration key exists, remvoe limitations
            demo = false;
        }
        else
        {
          
            System.DateTime date = System.DateTime.Now;
            // "reg" marks that an install time "di" was saved. On the first run neither key
            // exists, so the else branch records the current time. Later runs add 15 days to "di",
            // and once now is past that point the settings canvas opens with an expiry message and
            // the Return object is deactivated.
            if (PlayerPrefs.GetString("reg") == "true")
            {
                if (PlayerPrefs.GetString("reg") == "true") // insall date exists
                {
                    //install date saved
                    System.DateTime dateTime2 = System.Convert.ToDateTime(PlayerPrefs.GetString("di"));
					System.DateTime dateTimeExpiryDate = System.Convert.ToDateTime(PlayerPrefs.GetString("di"));

                    System.DateTime dateTimeTwo = dateTimeExpiryDate.AddDays(15);
                    if (System.DateTime.Compare(date, dateTimeTwo) > 0) //if installdate exist more than 15dys show splash error
                    {
                        GameObject.Find("SettingsCanvas").GetComponent<Canvas>().enabled = true;
                        GameObject.Find("LogText").GetComponent<Text>().text = " Demo Expired - Please Click Info" + GameObject.Find("LogText").GetComponent<Text>().text;
                        GameObject.Find("Return").active = false;
                        Debug.Log("Expired");
                    }
                }
            } else //save install date of flag may have beencaching
            {
                // Written with the culture-dependent default ToString and read back with
                // Convert.ToDateTime, so both sides rely on the same culture.
                PlayerPrefs.SetString("di", System.DateTime.Now.ToString());
                PlayerPrefs.SetString("reg", "true");
                Debug.Log("writing install date");
            }
        }

        // Only buttons whose start field reads exactly "Onstart" fire here, once per Start.
        for (int i = 0; i < totalbuttons; i++)
        {
            if (startTime[i] == "Onstart")
            {
                StartCoroutine(openurl(i));
            }
        }
        
    }
    void OnClick()
    {
        Debug.Log("clicked!");
    }
    void Update()
    {
        clockText.text = System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
        // Times use 12-hour text with an AM/PM designator, so config start and end values must
        // match it character for character, for example "07:30:00 PM".
        if (currentTime != System.DateTime.Now.ToString("hh:mm:ss tt"))
        {
            clock = true;
        }
        if (currentDateTime != System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt"))
        {
            dayclock = true;
        }
        // A time-only entry matches once every day; a start or end match both launch the same
        // command list.
        if (clock)
        {
            for (int i = 0; i < totalbuttons; i++)
            {
                if (System.DateTime.Now.ToString("hh:mm:ss tt") == startTime[i])
                {
                    StartCoroutine(openurl(i));
                }
                if (System.DateTime.Now.ToString("hh:mm:ss tt") == endTime[i])
                {
                    StartCoroutine(openurl(i));
                }
            }
            clock = false;
            currentTime = System.DateTime.Now.ToString("hh:mm:ss tt");
        }
        // A full date-time entry can match only in this loop and only during that one second,
        // since it never equals the time-only text.
        if (dayclock)
        {
            for (int i = 0; i < totalbuttons; i++)
            {
                if (System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt") == startTime[i])
                {
                    Debug.Log("start");
                    StartCoroutine(openurl(i));
                }
                if (System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt") == endTime[i])
                {
                    StartCoroutine(openurl(i));
                }
            }
            dayclock = false;
            currentDateTime = System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
        }
    }
    private void OpenList( string path)
    {
        // Only column 0 is ever used, so each row is simply one line of the file.
        int column = 0;
        string line = string.Empty;
        int rowcounter = 0;
        int buttoncounter = 0;
        
        StreamReader reader = new StreamReader(path);

        while ((line = reader.ReadLine()) != null)
        {
            configfields[rowcounter, column] = line;
            rowcounter = (rowcounter + 1);
        }
        reader.Close();
        for (int i = 0; i < rowcounter; i++)
        {


            // A record is "Button", a command count, a name, an image file name, then a URL line
            // and a delay line per command, then a start time and an end time. With 2 commands at
            // row i, the URLs sit at i+4 and i+6, the delays at i+5 and i+7, start at i+8 and end
            // at i+9.
            if (configfields[i, column] == "Button")
            {
                totalbuttons = (totalbuttons + 1);

                debugstring = "Button cmds ";
                // TryParse leaves 0 for a non-numeric count, giving a button with no commands
                // whose start and end are read from i+4 and i+5.
                int.TryParse(configfields[i + 1, column], out commandnum[buttoncounter]);
                debugstring = debugstring + (commandnum[buttoncounter]);
                buttonname[buttoncounter] = configfields[i + 2, column];
                imagesNames[buttoncounter] = configfields[i + 3, column];

                for (int cmd = 0; cmd < commandnum[buttoncounter]; cmd++)
                {
                    httpurl[buttoncounter, cmd] = configfields[i + 4 + (cmd * 2), column];
                    if (httpurl[buttoncounter, cmd] == null)
                    {
                        httpurl[buttoncounter, cmd] = string.Empty;
                    }
                    // A missing or non-numeric delay parses as 0, so the next command follows
                    // immediately.
                    int.TryParse(configfields[i + 5 + (cmd * 2), column],out delay[buttoncounter, cmd]);
                    debugstring = debugstring + " url " + httpurl[buttoncounter, cmd];

                }
                startTime[buttoncounter] = configfields[i + 4 + (commandnum[buttoncounter] * 2), column];
                endTime[buttoncounter] = configfields[i + 5 + (commandnum[buttoncounter] * 2), column];
                buttoncounter = (buttoncounter + 1);
            }
        }
        // The number of holders comes from GetbuttonCount, which counts the same "Button" lines,
        // so holder i lines up with the array entries at index i.
        InstantiateButtons(numberOfButtonsCount);
         
        Sprite mSprite =null;
        for (int i = 0; i < buttonHolders.Count; i++)
        {
            
            buttonHolders[i].buttonText.text = buttonname[i];
            // "None" leaves the prefab's own start and end label text in place.
            if (startTime[i] != "None")
            {
            buttonHolders[i].startText.text = startTime[i];
            }
            if (endTime[i] != "None")
            {
            buttonHolders[i].endText.text = endTime[i];
            }

            if (imagesNames[i]!= "None")
            {
                
                string imagesPath = Directory.GetCurrentDirectory() + "/" + imagesNames[i];
             
                if (File.Exists(imagesPath))
                {
                    byte[] bytes = File.ReadAllBytes(imagesPath);
                    // The 1x1 texture is a placeholder; LoadImage replaces its size and pixels
                    // with the decoded file.
                    Texture2D tex2D = new Texture2D(1, 1);
                    tex2D.LoadImage(bytes);

                   
                   
                    
                    mSprite = Sprite.Create(tex2D, new Rect(0.0f, 0.0f, tex2D.width, tex2D.height), new Vector2(tex2D.width / 2, tex2D.height / 2), 100.0f);
                }
                else
                {
                    Debug.Log("Files doest Exit : "+ imagesPath);
                    
                }
            }
            // A button shows either its image or its text: with a sprite the text is hidden, and
            // without one the image is hidden.
            if (mSprite == null)
            {
                buttonHolders[i].itemImage.gameObject.SetActive(false); 
            }
            else
            {
                buttonHolders[i].itemImage.sprite = mSprite;
                buttonHolders[i].buttonText.gameObject.SetActive(false); 
            }

            // Cleared on each pass so a button with no image does not reuse the previous button's
            // sprite.
            mSprite = null;
        }
        for (int i = 0; i < buttonHolders.Count; i++)
        {
            // Forces each spawned button to unit local scale after it has been parented under the
            // spawn holder.
            buttonHolders[i].transform.localScale = Vector3.one;
        }
    }
    IEnumerator openurl(int buttonnum)
    {
        Debug.Log(commandnum[buttonnum]);
        {
            // Commands run one after another: each request is awaited, then its delay elapses
            // before the next starts. A delay of 1500 waits 1.5 s.
            for (int cmd = 0; cmd < commandnum[buttonnum]; cmd++)
            {
                WWW www = new WWW(httpurl[buttonnum, cmd]);
                Debug.Log(httpurl[buttonnum, cmd]);
                // New entries are prepended, so the newest log line appears at the top of LogText.
                GameObject.Find("LogText").GetComponent<Text>().text = " " + httpurl[buttonnum, cmd] + "\n\n" + GameObject.Find("LogText").GetComponent<Text>().text;

                yield return www;// - await www

               Debug.Log(www.error);
               GameObject.Find("LogText").GetComponent<Text>().text = " " + www.error + "\n\n" + GameObject.Find("LogText").GetComponent<Text>().text;

                yield return new WaitForSeconds(delay[buttonnum, cmd] / 1000f);
                // Integer division here logs whole seconds only, so 1500 logs 1.
                Debug.Log(delay[buttonnum, cmd]/1000);
            }
        }
    }
    
    public void ButtonPress(int buttonnum)
    {
        StartCoroutine(openurl(buttonnum));
    }
    /// <summary>
    /// ButtonPress2 through ButtonPress9 run fixed indices 1 to 8; an index at or beyond the loaded
    /// button count throws when openurl reads commandnum.
    /// </summary>
    public void ButtonPress2()
    {
        StartCoroutine(openurl(1));
    }
    public void ButtonPress3()
    {
        
        StartCoroutine(openurl(2));
    }
    public void ButtonPress4()
    {
        
        StartCoroutine(openurl(3));
    }
    public void ButtonPress5()
    {
       
        StartCoroutine(openurl(4));
    }
    public void ButtonPress6()
    {
        StartCoroutine(openurl(5));
    }
    public void ButtonPress7()
    {
        StartCoroutine(openurl(6));
    }
    public void ButtonPress8()
    {
        StartCoroutine(openurl(7)); 
    }
    public void ButtonPress9()
    {
        StartCoroutine(openurl(8));
    }
    public void Settings()
    {
        GameObject.Find("SettingsCanvas").GetComponent<Canvas>().enabled = true;
    }
    public void ReturnButton()
    {
        
         GameObject.Find("SettingsCanvas").GetComponent<Canvas>().enabled = false;
    }
    /// <summary>
    /// Accepts the text when the character code at index 5 is exactly 3 above the one at index 4,
    /// for example 'a' (97) and 'd' (100). It then stores the "set" value that Start checks, so
    /// demo limits lift on the next Start. The text needs at least six characters, or the indexing
    /// throws.
    /// </summary>
    public void SubmitButton()
    {
        int date = 12;
        int dateletter = 3;
        int numberletter = 5;
        int led = 0;
        int rod = 0;
        string reg = string.Empty;
        string reg2 = string.Empty;

        reg = GameObject.Find("RegistrationText").GetComponent<Text>().text;
        char number = reg[4];// number letter is in position 4

        int numbervalue = number;// convert to ascii
        Debug.Log(numbervalue);
        number = reg[5];// number letter is in position 5

        int numbervalue2 = number;// convert to ascii
        Debug.Log(numbervalue2 - numbervalue);


        if ((numbervalue2 - numbervalue) == 3)//compare difference
        {
            Debug.Log("Success!");
            PlayerPrefs.SetString("set", "01AF649B32");
            GameObject.Find("LogText").GetComponent<Text>().text = " Successful Registration, Enjoy! \n" + GameObject.Find("LogText").GetComponent<Text>().text;
        }
    }

    public void InfoButton()
    {
        Application.OpenURL("http://www.producer.example/httpmatrix.htm");

    }
    /// <summary>
    /// OpenList appends to buttonHolders and adds to totalbuttons, so the old holders are
    /// destroyed, the list is cleared and the count is zeroed first. Onstart buttons are not re-run
    /// here.
    /// </summary>
    public void Refresh()
    {
        #region Clearing All Stored Variables And Info
        numberOfButtonsCount = GetbuttonCount(defaultPath);
        Debug.Log("Button Count = " + numberOfButtonsCount);
        type = new string[numberOfButtonsCount];
        commandnum = new int[numberOfButtonsCount];
        httpurl = new string[numberOfButtonsCount, maxCommands];
        buttonname = new string[numberOfButtonsCount];
        imagesNames = new string[numberOfButtonsCount];
        startTime = new string[numberOfButtonsCount];
        delay = new int[numberOfButtonsCount, maxCommands];
        endTime = new string[numberOfButtonsCount];
        configfields = new string[1000, 100];
        triggered = true;
        clock = true;
        demo = true;
        currentTime = System.DateTime.Now.ToString("hh:mm:ss tt");
        currentDateTime = System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");

        for (int i = 0; i < buttonHolders.Count; i++)
        {
            Destroy(buttonHolders[i].gameObject);
        }
        buttonHolders.Clear();
        totalbuttons = 0;
        #endregion
        OpenList(defaultPath);
    }
    /// <summary>
    /// Reloads at once; a path that cannot be opened makes the StreamReader in GetbuttonCount
    /// throw.
    /// </summary>
    public void ChangeDefaultPath(string value)
    {
        defaultPath = value;
        Refresh(); 
    }
    void InstantiateButtons(int count)
    {
        Debug.Log("Instantiating count : " + count);

        for (int i = 0; i < count; i++)
        {
            ButtonUiHolder holder = Instantiate(buttonPrefab, buttonsSpawnHolder).GetComponent<ButtonUiHolder>();
            holder.id = i;
            buttonHolders.Add(holder);
        }
    }
    /// <summary>
    /// value is a button index; it runs that button's full command list in the same way as
    /// ButtonPress.
    /// </summary>
    public void OnButtonPressedWithID(int value)
    {
        Debug.Log(value+" , Pressed");
        StartCoroutine(openurl(value));
    }
    /// <summary>
    /// Reads the whole file a separate time into a throwaway array just to count "Button" lines,
    /// under the same 1000-line limit as OpenList.
    /// </summary>
    int GetbuttonCount(string filePath)
    {
        int numberOfButtons = 0;
        int column = 0;
        string line = string.Empty;
        int rowcounter = 0;
        string[,] tempconfigfields = new string[1000, 100];

        StreamReader reader = new StreamReader(filePath);

        while ((line = reader.ReadLine()) != null)
        {
            tempconfigfields[rowcounter, column] = line;
            rowcounter = (rowcounter + 1);
        }

        reader.Close();

        for (int i = 0; i < rowcounter; i++)
        {
            if (tempconfigfields[i, column] == "Button")
            {
                numberOfButtons = (numberOfButtons + 1);
            }
        }
        return numberOfButtons;
    }

    /// <summary>
    /// Polls isDone once per frame, then assigns the downloaded texture to the object named
    /// "RawImage".
    /// </summary>
    IEnumerator LoadImage(string path)
    {
        WWW www = new WWW(path);
        while (!www.isDone)
        {
            yield return null;
        }
        GameObject image = GameObject.Find("RawImage");
        image.GetComponent<RawImage>().texture = www.texture;
    }
}
