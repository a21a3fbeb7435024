/*
 * Serializable shapes for a theme list: each theme has an id, cost, name, scene, level name and
 * challenges with id and description.
 */
using UnityEngine;
using System;

[Serializable]
public class ThemeDto
{
    public Theme[] themes = null;
}

[Serializable]
public class Theme
{
    public int id = 0;
    public int cost = 0;
    public string name = null;

    public string scene;
    public string levelName; // name of level to load in bundle

    public Challenge[] challenges = null;
}

[Serializable]
public class Challenge
{
    public int id = 0;
    public string description = null;
}
