/*
 * Plain serializable records with public fields whose names match the keys of the loaded data.
 * GameDataList groups the game entries and the category entries. A game's enabled flag starts as
 * true unless the data sets it.
 */
using System;

[Serializable]
public class GameData
{
    public string name;
    public string display_name;
    public string description;
    public string[] exe_path;
    public string category;
    public string version;
    public bool is_daemon;
    public bool enabled = true;
}

[Serializable]
public class CategoryData
{
    public string name;
    public ColorData colors;
}

[Serializable]
public class ColorData
{
    public int[] bottom_left;     
    public int[] middle;       
    public int[] top_right;       
}

[Serializable]
public class GameDataList
{
    public GameData[] games;
    public CategoryData[] categories;
}
