// The scene of ../shared/JOBS.md, built as Unity would load it: the objects, their components,
// the inspector's fields, the prefabs of the rows, and the buttons and slider wired to the scripts.
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// Builds the whole scene in code: each object is made, its script fields are filled as an
/// inspector would fill them, the row prefabs are assembled, and buttons and the slider are wired
/// to script methods. The finished references are kept in Scene's fields. Objects are created as
/// roots, so their behaviours get OnEnable at once, before Build fills in their fields. Start comes
/// only on the first Engine.Step, after all the wiring is done. Both panels are filled while active
/// and switched off last.
/// </summary>
public class Scene
{
    public TVPlayer tvPlayer;
    public TVController tvController;
    public TwitchStream twitchStream;
    public MenuCanvas menuCanvas;
    public AddShowing addShowing;
    public TVSchedule tvSchedule;
    public SeriesInventory seriesInventory;
    public FileManagerTest fileManager;
    public Slider volumeSlider;

    // The working folder holds "Movie Data/"; a new one gets the shipped one.
    public static void PrepareWorkingFolder()
    {
        // Only missing files are copied, so files already in the working folder are kept.
        // Subfolders of the shipped folder are not copied.
        string shipped = Path.Combine(AppContext.BaseDirectory, "Movie Data");
        Directory.CreateDirectory("Movie Data");
        foreach (string file in Directory.GetFiles(shipped))
            if (!File.Exists(Path.Combine("Movie Data", Path.GetFileName(file))))
                File.Copy(file, Path.Combine("Movie Data", Path.GetFileName(file)));
    }

    static GameObject Add(string name, Transform parent, params Type[] components)
    {
        // The new object starts as an active root, so its behaviours get OnEnable here, before
        // SetParent moves it. The move itself sends neither OnEnable nor OnDisable.
        var go = new GameObject(name, components);
        if (parent != null)
            go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        // The first component of type T is the one just added, since the new object holds only a
        // Transform besides it.
        return Add(name, parent, typeof(T)).GetComponent<T>();
    }

    static Button Button(string name, Transform parent, UnityAction onClick)
    {
        Button button = Add<Button>(name, parent);
        button.onClick.AddListener(onClick);
        return button;
    }

    static GameObject Prefab(string name, params Type[] components)
    {
        GameObject prefab = Add(name, null, components);
        // Its components were enabled while it was briefly a root. Once it is out of the roots, it
        // and its children count as inactive, so Step, Find and Show skip it.
        Engine.MakePrefab(prefab);
        return prefab;
    }

    static TMP_InputField HiddenField(Transform parent)
    {
        TMP_InputField field = Add<TMP_InputField>("Field", parent);
        // The field starts inactive, so Find and Show skip it until something activates it.
        field.gameObject.SetActive(false);
        return field;
    }

    public static Scene Build()
    {
        var scene = new Scene();
        Add("Main Camera", null);

        Transform tv = Add("TV", null).transform;
        // These scripts get OnEnable as they are added, before player.movieData or
        // twitchStream.player are set.
        TVPlayer player = scene.tvPlayer = tv.gameObject.AddComponent<TVPlayer>();
        player.movieData = ScriptableObject.CreateInstance<MovieData>();
        scene.tvController = tv.gameObject.AddComponent<TVController>();
        tv.gameObject.AddComponent<ApplicationControler>();
        scene.twitchStream = tv.gameObject.AddComponent<TwitchStream>();
        scene.twitchStream.player = player;

        MenuCanvas menu = scene.menuCanvas = Add<MenuCanvas>("MenuCanvas", null);
        menu.player = player;
        menu.content = Add("Content", menu.transform).transform;
        Add<TextMeshProUGUI>("Title", Add("Header", menu.transform).transform);
        menu.columPrefab = Prefab("Column");
        menu.containerPrefab = Prefab("Item");
        Add<TextMeshProUGUI>("Text", menu.containerPrefab.transform);

        // Both panels are roots and stay active while they are filled, so the scripts under them
        // count as active until the end of Build.
        Canvas lPanel = scene.tvController.LPanel = Add<Canvas>("LPanel", null);
        Canvas rPanel = scene.tvController.RPanel = Add<Canvas>("RPanel", null);

        AddShowing showing = scene.addShowing = Add<AddShowing>("AddShowing", lPanel.transform);
        showing.tv = player;
        showing.content = Add("Content", showing.transform).transform;
        showing.indexField = Add<TMP_InputField>("Index", showing.transform);
        showing.yearField = Add<TMP_InputField>("Year", showing.transform);
        showing.monthField = Add<TMP_InputField>("Month", showing.transform);
        showing.dayField = Add<TMP_InputField>("Day", showing.transform);
        showing.hourField = Add<TMP_InputField>("Hour", showing.transform);
        showing.minuteField = Add<TMP_InputField>("Minute", showing.transform);
        showing.secondField = Add<TMP_InputField>("Second", showing.transform);
        // These names become paths for Program: "click AddShowing/Save" reaches this button while
        // LPanel is active.
        Button("Save", showing.transform, showing.SaveShowing);
        Button("Remove", showing.transform, showing.RemoveShowing);
        // The row's children keep the order Index, Name, Delete, so a numeric path reaches them as
        // 0, 1 and 2.
        showing.movieContainer = Prefab("Movie", typeof(Image), typeof(MovieContainer));
        Add<TextMeshProUGUI>("Index", showing.movieContainer.transform);
        HiddenField(Add<TextMeshProUGUI>("Name", showing.movieContainer.transform).transform);
        Add<Button>("Delete", showing.movieContainer.transform);

        TVSchedule schedule = scene.tvSchedule = showing.schedule = Add<TVSchedule>("TVSchedule", lPanel.transform);
        schedule.tvPlayer = player;
        schedule.content = Add("Content", schedule.transform).transform;
        schedule.dateText = Add<TextMeshProUGUI>("Date", schedule.transform);
        Button("Now", schedule.transform, schedule.ChangeViewDateNow);
        Button("DayDown", schedule.transform, schedule.ChangeViewDateDayDown);
        Button("DayUp", schedule.transform, schedule.ChangeViewDateDayUp);
        Button("MonthDown", schedule.transform, schedule.ChangeViewDateMonthDown);
        Button("MonthUp", schedule.transform, schedule.ChangeViewDateMonthUp);
        Button("YearDown", schedule.transform, schedule.ChangeViewDateYearDown);
        Button("YearUp", schedule.transform, schedule.ChangeViewDateYearUp);
        schedule.slotPrefab = Prefab("Showing", typeof(ShowingContainer));
        Add<TextMeshProUGUI>("Name", Add("NameBox", schedule.slotPrefab.transform, typeof(Image)).transform);
        Transform timeBox = Add("TimeBox", schedule.slotPrefab.transform, typeof(Image)).transform;
        Add<TextMeshProUGUI>("Time", timeBox);
        Add<TextMeshProUGUI>("Duration", timeBox);

        SeriesInventory series = scene.seriesInventory = Add<SeriesInventory>("SeriesInventory", lPanel.transform);
        series.player = player;
        Button("Add", series.transform, series.AddMovieToSeries);
        Button("Remove", series.transform, series.RemoveMovieFromSeries);
        series.content = Add("Content", series.transform).transform;
        series.SeriesNameField = Add<TMP_InputField>("Name", series.transform);
        Button("Create", series.transform, player.CreateSeries);
        series.seriesContainerPrefab = Prefab("Episode", typeof(Image), typeof(SeriesContainer));
        HiddenField(Add<TextMeshProUGUI>("Name", series.seriesContainerPrefab.transform).transform);
        Add<Button>("Up", series.seriesContainerPrefab.transform);
        Add<Button>("Down", series.seriesContainerPrefab.transform);

        FileManagerTest files = scene.fileManager = Add<FileManagerTest>("FileManager", rPanel.transform);
        files.tvPlayer = player;
        files.showing = showing;
        Add<VideoPlayer>("Reader", files.transform);
        Button("Import", rPanel.transform, files.ShowFileDialog);
        Slider slider = scene.volumeSlider = Add<Slider>("Volume", rPanel.transform);
        // The value is set before the listener is added, so the change from 0 to 1 reaches no
        // listener and SetVolume isn't called during Build.
        slider.value = 1;
        // The slider's new value is dropped here, since SetVolume takes no argument.
        slider.onValueChanged.AddListener(value => player.SetVolume());

        player.volumeSlider = slider;
        player.tvschedule = schedule;
        player.seriesInventory = series;
        player.addShowing = showing;
        player.menuCanvas = menu;
        // Switching the panels off sends OnDisable to the behaviours on the active objects under
        // them and clears their coroutines. Their buttons can't be found by path until a panel is
        // active again.
        lPanel.gameObject.SetActive(false);
        rPanel.gameObject.SetActive(false);
        return scene;
    }
}
