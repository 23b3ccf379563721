/*
 * Runs a picture quiz built from folders under the streaming assets QuestCollection directory. Its
 * first level of subfolders is listed as buttons, and picking one lists that folder's subfolders.
 * Picking one of those loads every png, jpg or jpeg inside as a question whose answer text is the
 * file name. Button clicks pass through StartGameCategory and StartGame into LoadGame, which
 * awaits LoadSettings and then calls LoadQuestion. SwitchImage scores a choice, starts the
 * countdown that TimerFixed runs each physics step, and moves on using the shared Key, CountTrues
 * and CountFalses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Threading.Tasks;

public class ContentUI : MonoBehaviour
{
    /// <summary>
    /// One question: the sprite the player must pick and the text shown as the prompt; LoadSettings
    /// builds one per decoded image file.
    /// </summary>
    [System.Serializable]
    public class Item
    {
        [Header("Картинка с правильным ответом")]
        [SerializeField] public Sprite ImageAnswer;
        [Header("Ответ")]
        [SerializeField] public string TextAnswer;
    }

    /// <summary>
    /// Read from settings.json with JsonUtility, which stores the private Speed field; Speed is
    /// both the seconds a result panel stays visible and the divisor for the timer fill.
    /// </summary>
    [System.Serializable]
    public class Settings
    {
        [SerializeField]
        private float Speed;

        [SerializeField]
        public float GetSpeed
        {
            get
            {
                return Speed;
            }
            set
            {
                Speed = value;
            }
        }
    }

    /// <summary>
    /// The current question's correct sprite, compared by reference in SwitchImage.
    /// </summary>
    [Header("Image Правильного ответа")]
    [SerializeField] private Sprite SpriteAnswer;


    [Header("Text Правильного ответа")]
    [SerializeField] private Text TextAnswer;

    [Header("Text Загрузки")]
    [SerializeField] private Text TextLoadLevels;

    [Header("Список вариантов ответов")]
    [SerializeField] private List<Image> ImageOptions;

    [Header("Список всех картинок")]
    [SerializeField] private List<Sprite> SpritesOptions;

    [Header("Коллекция вопросов")]
    [SerializeField] private List<Item> Items;



    [Header("Результат")]
    [SerializeField] private GameObject TrueUI;
    [Header("Результат")]
    [SerializeField] private GameObject FinUI;
    [Header("Результат")]
    [SerializeField] private GameObject FalseUI;
    [Header("Результат")]
    [SerializeField] private GameObject QuestEmpty;
    [Header("Результат")]
    [SerializeField] private GameObject LanguageEmpty;
    [Header("Результат")]
    [SerializeField] private GameObject CategoryEmpty;
    [Header("Результат")]
    [SerializeField] private GameObject QuestLoad;
    [Header("Результат")]
    [SerializeField] private GameObject QuestSwitch;
    [Header("Результат")]
    [SerializeField] private GameObject QuestSwitchCategory;
    [Header("Результат")]
    [SerializeField] private GameObject QuestSwitchItem;

    [Header("Список уровней")]
    [SerializeField] private Transform QuestSwitchList;
    [Header("Список уровней")]
    [SerializeField] private Transform QuestSwitchListCategory;

    [Header("Настройки игры")]
    [SerializeField] private Settings SettingsCore = new Settings() { GetSpeed = 1 };

    [Header("Время До конца")]
    [SerializeField] private Text TimeText1;
    [Header("Время До конца")]
    [SerializeField] private Text TimeText2;
    [Header("Время До конца")]
    [SerializeField] private Text StatusAll;
    [Header("Время До конца")]
    [SerializeField] private Text StatusTrue;
    [Header("Время До конца")]
    [SerializeField] private Text StatusFalse;
    [Header("Время До конца")]
    [SerializeField] private Text StatusTrueFin;
    [Header("Время До конца")]
    [SerializeField] private Text StatusFalseFin;
    [Header("Время До конца")]
    [SerializeField] private Image TimeImage1;
    [Header("Время До конца")]
    [SerializeField] private Image TimeImage2;
    /// <summary>
    /// Seconds left on the result countdown; SwitchImage sets it to Speed and TimerFixed lowers it.
    /// </summary>
    public float TimeSpawn = 0;
    private bool AnswerSelect = false;

    private void Start()
    {
        SwitchLevel();
    }


    public void SwitchLevel()
    {
        QuestSwitch.SetActive(true);
        QuestSwitchCategory.SetActive(false);
        TrueUI.SetActive(false);
        FinUI.SetActive(false);
        FalseUI.SetActive(false);
        QuestEmpty.SetActive(false);
        QuestLoad.SetActive(false);
        LanguageEmpty.SetActive(false);
        // Creating the root when it is absent lets GetDirectories run on a fresh install and leads
        // to the empty panel instead of a missing-directory exception.
        string DirectoryMaster = Application.streamingAssetsPath + "/QuestCollection/";
        if (!Directory.Exists(DirectoryMaster))
        {
            Directory.CreateDirectory(DirectoryMaster);
        }
        var Directories = Directory.GetDirectories(DirectoryMaster);
        // Old buttons are removed first so repeat visits don't stack duplicate entries.
        CleanTransform(QuestSwitchList);
        if ( Directories.Length < 1)
        {
            LanguageEmpty.SetActive(true);
            return;
        }
        foreach (var item in Directories)
        {
            string filename = Path.GetFileName(item);
            var entry = Instantiate(QuestSwitchItem, QuestSwitchList);
            var Button = entry.GetComponentInChildren<Button>();
            var Text = entry.GetComponentInChildren<Text>();
            Text.text = filename;
            // filename is declared inside the loop, so each listener captures its own folder name.
            Button.onClick.AddListener(() => {
                StartGameCategory(filename);
            });
        }
    }
    public void StartGameCategory(string directory)
    {
        DirectorySwitch = directory;
        QuestSwitch.SetActive(false);
        SwitchCaregoty();
    }

    public void SwitchCaregoty()
    {
        QuestSwitchCategory.SetActive(true);
        QuestSwitch.SetActive(false);
        TrueUI.SetActive(false);
        FinUI.SetActive(false);
        FalseUI.SetActive(false);
        QuestEmpty.SetActive(false);
        QuestLoad.SetActive(false);
        // The category list is the subfolders of the folder picked in SwitchLevel.
        CategoryEmpty.SetActive(false); string DirectoryMaster = Application.streamingAssetsPath + "/QuestCollection/"+DirectorySwitch;
        if (!Directory.Exists(DirectoryMaster))
        {
            Directory.CreateDirectory(DirectoryMaster);
        }
        var Directories = Directory.GetDirectories(DirectoryMaster);
        CleanTransform(QuestSwitchListCategory);
        if (Directories.Length < 1)
        {
            CategoryEmpty.SetActive(true); 
            return;
        }
        foreach (var item in Directories)
        {
            string filename = Path.GetFileName(item);
            var entry = Instantiate(QuestSwitchItem, QuestSwitchListCategory);
            var Button = entry.GetComponentInChildren<Button>();
            var Text = entry.GetComponentInChildren<Text>();
            Text.text = filename;
            Button.onClick.AddListener(() => {
                StartGame(filename);
            });
        }
    }

    /// <summary>
    /// Children are copied into an array first because DestroyImmediate detaches them at once,
    /// which would change the collection being enumerated.
    /// </summary>
    private void CleanTransform(Transform item)
    {

        int key = 0;
        GameObject[] array = new GameObject[item.childCount];
        foreach (Transform sub in item)
        {
            array[key] = sub.gameObject;
            key++;
        }
        foreach (GameObject child in array)
        {
            DestroyImmediate(child);
        }
    }
    public void StartGame(string directory)
    {
        CategorySwitch = directory;
        QuestSwitchCategory.SetActive(false);
        LoadGame();
    }
    /// <summary>
    /// Callers don't wait on this async void method; the loading panel stays visible across the
    /// await while images decode.
    /// </summary>
    async void LoadGame() { 
        QuestLoad.SetActive(true);
        // LoadSettings only increments LevelMax and LevelLoad, so they must start at zero; Key and
        // the scores restart the round.
        Key = CountTrues = CountFalses = LevelMax = LevelLoad = 0;
        await LoadSettings();
        // The bool result isn't checked; with no images Items is empty and LoadQuestion shows the
        // empty panel itself.
        LoadQuestion();
        QuestLoad.SetActive(false);
    }

    private void FixedUpdate()
    {
        TimerFixed();
    }

    private async Task<bool> LoadSettings()
    {
        string DirectoryMaster = Application.streamingAssetsPath + "/QuestCollection/";
        string DirectoryMasterFile = DirectoryMaster + "settings.json";
        if (!File.Exists(DirectoryMasterFile))
        {
            File.WriteAllText(DirectoryMasterFile, JsonUtility.ToJson(SettingsCore));
        }
        SettingsCore = JsonUtility.FromJson<Settings>(File.ReadAllText(DirectoryMasterFile));
        // The previous category's sprites and their textures are destroyed before the lists are replaced.
        foreach (var old in SpritesOptions)
        {
            DestroyImmediate(old.texture);
            DestroyImmediate(old);
        }
        Items = new List<Item>();
        SpritesOptions = new List<Sprite>();
        // Images come from root, then the chosen folder, then the chosen category, while
        // settings.json stays at the root and is shared by all of them.
        string[] files = Directory.GetFiles(DirectoryMaster + DirectorySwitch+"/"+CategorySwitch);
        foreach (var item in files)
        {
            string extension = Path.GetExtension(item);
            // The string comparison is case-sensitive, so a file ending in .PNG is neither counted
            // nor loaded.
            if (extension == ".png" || extension == ".jpg" || extension == ".jpeg")
            {
                LevelMax++;

            }
        }
        // LevelMax counts candidate files before any decoding so the progress label has a total;
        // LevelLoad counts only those that decode.
        if (LevelMax < 1) { 
            QuestEmpty.SetActive(true);
            return false;
        }
        foreach (var item in files)
        {
            // Set before each file is handled, so the label shows how many were loaded before it.
            TextLoadLevels.text = string.Format("{0} / {1}", LevelLoad, LevelMax);
            string text = Path.GetFileNameWithoutExtension(item);
            string extension = Path.GetExtension(item);
            if (extension == ".png" || extension == ".jpg" || extension == ".jpeg")
            {
                Texture2D spriteTexture = LoadTexture(item);
                // A picture that can't be decoded is skipped.
                if (spriteTexture == null)
                {
                    continue;
                }
                // The sprite covers the whole texture, with its pivot at the bottom-left and 100
                // pixels per unit.
                Sprite spr = Sprite.Create(spriteTexture, new Rect(0, 0, spriteTexture.width, spriteTexture.height), new Vector2(0, 0), 100.0f, 0, SpriteMeshType.FullRect);
                // The file name without extension becomes the answer text, so cat.png gives cat.
                Items.Add(new Item() { TextAnswer = text, ImageAnswer = spr });
                SpritesOptions.Add(spr);
                LevelLoad++;
                // The short await hands control back to Unity so the progress label can redraw
                // between images.
                await Task.Delay(1);

            }
        }
        return true;
    }



    /// <summary>
    /// Returns a decoded texture, or null when the file is missing or LoadImage fails; LoadImage
    /// replaces the 2×2 placeholder size with the image's own size.
    /// </summary>
    public static Texture2D LoadTexture(string FilePath)
    {
        if (File.Exists(FilePath))
        {
            byte[] FileData = File.ReadAllBytes(FilePath);
            Texture2D Tex2D = new Texture2D(2, 2);      
            if (Tex2D.LoadImage(FileData))
            {
                return Tex2D;                 
            }
        }
        return null;                    
    }
    private void TimerFixed()
    {
        if (!AnswerSelect)
        {
            return;
        }
        // The format {0:0} rounds to whole seconds, and the fill is the share of Speed left, so
        // Speed 2 with 0.5 left gives 0.25; a non-positive Speed gives 0 rather than dividing by
        // it.
        TimeText1.text = TimeText2.text = string.Format("{0:0}", TimeSpawn);
        TimeImage1.fillAmount = TimeImage2.fillAmount = SettingsCore.GetSpeed > 0 ? TimeSpawn / SettingsCore.GetSpeed : 0;
        if (TimeSpawn > 0)
        {
            // Called from FixedUpdate, Time.deltaTime returns the fixed step, so the countdown
            // follows physics time.
            TimeSpawn -= Time.deltaTime;
        }
        else
        {
            // When time runs out, both result panels hide and the timer stops until the next
            // answer.
            TrueUI.SetActive(false);
            FalseUI.SetActive(false);
            AnswerSelect = false;

        }
    }
    /// <summary>
    /// Zero-based index of the current question in Items.
    /// </summary>
    int Key = 0;
    int CountTrues = 0;
    int CountFalses = 0;
    int LevelLoad = 0;
    int LevelMax = 0;
    /// <summary>
    /// DirectorySwitch and CategorySwitch are the chosen folder names that LoadSettings joins into
    /// the image path.
    /// </summary>
    string DirectorySwitch = "";
    string CategorySwitch = "";
    private void LoadQuestion()
    {
        if (Items.Count < 1)
        {
            QuestEmpty.SetActive(true);
            return;
        }


        // Past the last item, the finish panel shows the totals and the counters reset, so
        // StartQuestion replays from the first question.
        if (Items.Count - 1 < Key)
        {
            FinUI.SetActive(true);
            StatusTrueFin.text = string.Format("{0}", CountTrues);
            StatusFalseFin.text = string.Format("{0}", CountFalses);
            Key = 0;
            CountTrues = 0;
            CountFalses = 0;
            return;
        }
        SpriteAnswer = Items[Key].ImageAnswer;
        TextAnswer.text = Items[Key].TextAnswer;
        // Shows the zero-based index over the number of loaded sprites, for example 0 / 5 on the
        // first of five.
        StatusAll.text = string.Format("{0} / {1}", Key, SpritesOptions.Count);
        StatusTrue.text = string.Format("{0}", CountTrues);
        StatusFalse.text = string.Format("{0}", CountFalses);
        // Each option slot draws random sprites until DublicateFalse accepts one, keeping the last
        // draw after 100 tries; with 3 sprites and 4 slots only two distinct wrong pictures exist,
        // so the later slots keep a repeat.
        Sprite[] SelectImages = new Sprite[ImageOptions.Count];
        for (int i = 0; i < SelectImages.Length; i++)
        {
            Sprite sprite = null;
            int key = 0;
            while (key < 100 && DublicateFalse(SelectImages, sprite = RandomImage(), Items[Key].ImageAnswer))
            {
                key++;
            }
            SelectImages[i] = sprite;
        }
        // Overwriting one random slot with the answer makes sure it is among the options.
        int RandomAnswer = Random.Range(0, SelectImages.Length);
        SelectImages[RandomAnswer] = Items[Key].ImageAnswer;
        for (int i = 0; i < SelectImages.Length; i++)
        {
            ImageOptions[i].sprite = SelectImages[i];
        }
    }

    /// <summary>
    /// Picks from all loaded sprites, answer included; the integer Random.Range excludes the upper
    /// bound.
    /// </summary>
    public Sprite RandomImage()
    {
        return SpritesOptions[Random.Range(0, SpritesOptions.Count)];
    }

    /// <summary>
    /// Returns true to reject a candidate if it is the answer, if a filled slot already holds it,
    /// or if any slot holds the answer; unfilled slots are null, and an empty array always yields
    /// false.
    /// </summary>
    public bool DublicateFalse(Sprite[] sprites, Sprite spr, Sprite answer)
    {

        foreach (var item in sprites)
        {
            if (spr == answer)
            {
                return true;
            }
            if (item == spr)
            {
                return true;
            }
            if (item == answer)
            {
                return true;
            }
        }
        return false;
    }




    /// <summary>
    /// Steps back one question; NormallyKey stops the index at 0.
    /// </summary>
    public void RedoQuestion()
    {
        Key = NormallyKey(Key - 1);
        LoadQuestion();
    }
    public void NextQuestion()
    {
        Key = NormallyKey(Key + 1);
        LoadQuestion();
    }
    /// <summary>
    /// Counts a skip as a wrong answer and advances, by passing no sender to SwitchImage.
    /// </summary>
    public void NextQuestionFalse()
    {
        SwitchImage(null);
    }

    /// <summary>
    /// Hides the finish panel and shows the question at Key, which is 0 after a finished round.
    /// </summary>
    public void StartQuestion()
    {
        FinUI.SetActive(false);
        LoadQuestion();
    }
    /// <summary>
    /// Clamps negatives to 0 and leaves other values alone: -1 gives Min(0, 1) = 0, while 3 gives
    /// Min(3, 3) = 3.
    /// </summary>
    public int NormallyKey(int key)
    {
        return Mathf.Min(Mathf.Max(key, 0), Mathf.Abs(key));

    }
    /// <summary>
    /// Compares the clicked Image's sprite by reference with the current answer, and a null sender
    /// counts as wrong. The result panel stays up for Speed seconds via TimerFixed while the next
    /// question loads behind it.
    /// </summary>
    public void SwitchImage(Image sender)
    {
        AnswerSelect = true;
        TimeSpawn = SettingsCore.GetSpeed;
        if (sender && sender.sprite == SpriteAnswer)
        {
            CountTrues++;
            TrueUI.SetActive(true);
        }
        else
        {
            CountFalses++;
            FalseUI.SetActive(true);
        }
        NextQuestion();
    }
}
