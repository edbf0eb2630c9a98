/*
 * Level editor page that lays out a grid of EBlock prefabs, seven wide and height rows tall, saves
 * their states as JSON to a numbered text file and loads them back. OnMakeBoard picks the first
 * unused level number and builds a fresh board. OnSave writes each block's State, in list order,
 * to currentLevel's file, and OnLoad rebuilds the grid from that file. prefabList records every
 * spawned object, and RemoveBoard destroys them before each rebuild and when the page is left.
 * Paths sit under the data folder, with an extra folder when the postfix is not empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using Alpha;

public class EditPage : APPageHandler
{
    [SerializeField]
    private Transform prefabParent;
    [SerializeField]
    private GameObject prefab;
    [SerializeField]
    private InputField textLevel;
    /// <summary>
    /// Blocks in creation order; entry i sits at column i % width and row i / width, and save order
    /// follows this list.
    /// </summary>
    private List<GameObject> prefabList = new List<GameObject>();
    private int height = 1;
    private int width = 7;
    private int currentLevel = 1;

    #region mono methods
    private void Update()
    {
        if (Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            // Wheel up moves the board down and wheel down moves it up, at 10 units per second of
            // frame time.
            prefabParent.Translate(0, -Time.deltaTime*10, 0);
        }
        else if (Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            prefabParent.Translate(0, Time.deltaTime*10, 0);
        }
    }
    #endregion

    #region private methods
    private void RemoveBoard()
    {
        for (int index = 0; index < prefabList.Count; ++index)
        {
            Destroy(prefabList[index]);
        }
        prefabList.Clear();
    }
    string GetFilePath()
    { 
        string fileName = null;
        if (string.IsNullOrEmpty(DataContainer<Data.Root>.GetPostfix()))
            fileName = Application.dataPath + "/Data/text/levels";
        else
            fileName = Application.dataPath + "/Data/text/" + DataContainer<Data.Root>.GetPostfix() + "/levels";
        return fileName;
    }
    /// <summary>
    /// Probes 1.txt, 2.txt and so on, and returns the first number that has no file: with 1, 2 and
    /// 4 present it returns 3.
    /// </summary>
    private static int GetNextLevelIndex()
    {
        int nextLevel = 1;
        string fullPath = null;
        
        if (string.IsNullOrEmpty(DataContainer<Data.Root>.GetPostfix()))
            fullPath = Application.dataPath + "/Data/text/levels/" + nextLevel.ToString() + ".txt";
        else
            fullPath = Application.dataPath + "/Data/text/" + DataContainer<Data.Root>.GetPostfix() + "/levels/" + nextLevel.ToString() + ".txt";

        while (File.Exists(fullPath))
        {
            ++nextLevel;
            if (string.IsNullOrEmpty(DataContainer<Data.Root>.GetPostfix()))
                fullPath = Application.dataPath + "/Data/text/levels/" + nextLevel.ToString() + ".txt";
            else
                fullPath = Application.dataPath + "/Data/text/" + DataContainer<Data.Root>.GetPostfix() + "/levels/" + nextLevel.ToString() + ".txt";
        }
        return nextLevel;
    }
    #endregion

    #region override methods
    public override void OnWillEnter(object param)
    {
    }
    public override void OnDidLeave()
    {
        RemoveBoard();
    }
    #endregion

    #region public methods
    public void OnChangeLevel(string value)
    {
        int resultValue = 0;
        // Input that is not a number leaves currentLevel unchanged.
        if (int.TryParse(value, out resultValue))
        {
            currentLevel = resultValue;
        }
    }

    public void OnChangeHeight(string value)
    {
        int resultValue = 0;
        if (int.TryParse(value, out resultValue))
        {
            height = resultValue;
        }
    }

    public void OnMakeBoard()
    {
        // The level number comes from the files, replacing whatever was typed, and is then shown
        // in the input field.
        currentLevel = GetNextLevelIndex();
        textLevel.text = string.Format("{0}", currentLevel);
        // 기존에 생성 된 보드 모두 파괴
        RemoveBoard();
        GameObject go = null;
        for (int index = 0; index < width* height; index++)
        {
            int x = index%width;
            int y = index / width;
            go = Instantiate(prefab);
            go.transform.parent = prefabParent;
            go.transform.localScale = Vector3.one * 0.9f;
            // Cells are 0.8 units apart with column 0 at -2.4, so seven columns span -2.4 to 2.4;
            // rows grow upward from 0.
            go.transform.localPosition = new Vector3(x*0.8f - 2.4f, y * 0.8f, 0);
            EBlock block = go.GetComponent<EBlock>();
            block.Init();
            prefabList.Add(go);
        }
    }

    public void OnSave()
    {
        Data.LevelData data = new Data.LevelData();
        for (int index = 0; index < prefabList.Count; ++index)
        {
            // States are stored in grid order, so loading needs the same width to put each one
            // back in its cell.
            data.blockInfo.Add(prefabList[index].GetComponent<EBlock>().State);
        }
        string jString = JsonUtility.ToJson(data);
        
        string filePath = GetFilePath();
        int level = currentLevel;
        // Writes to filePath/level.txt and replaces any file with that number.
        string fullPath = string.Format("{0}/{1}.txt", filePath, level);
        File.WriteAllText(fullPath, jString);
    }

    public void OnLoad()
    {
        string fullPath = null;
        if (string.IsNullOrEmpty(DataContainer<Data.Root>.GetPostfix()))
            fullPath = Application.dataPath + "/Data/text/levels/" + currentLevel.ToString() + ".txt";
        else
            fullPath = Application.dataPath + "/Data/text/" + DataContainer<Data.Root>.GetPostfix() + "/levels/" + currentLevel.ToString() + ".txt";

        // When the file is missing, nothing happens and the current board stays.
        if (File.Exists(fullPath) == false)
            return;
        
        using (StreamReader reader = new StreamReader(fullPath))
        {
            string json = reader.ReadToEnd();
            Data.LevelData data = JsonUtility.FromJson<Data.LevelData>(json);
            // 기존에 생성 된 보드 모두 파괴
            RemoveBoard();
            GameObject go = null;
            // Row count follows the saved entry count: 14 entries rebuild two rows of seven,
            // whatever the height field says.
            for (int index = 0; index < data.blockInfo.Count; index++)
            {
                int x = index % width;
                int y = index / width;
                go = Instantiate(prefab);
                go.transform.parent = prefabParent;
                go.transform.localScale = Vector3.one * 0.9f;
                go.transform.localPosition = new Vector3(x * 0.8f - 2.4f, y * 0.8f, 0);
                EBlock block = go.GetComponent<EBlock>();
                block.Init();
                block.SetState(data.blockInfo[index]);
                prefabList.Add(go);
            }
        }
    }
    #endregion
}
