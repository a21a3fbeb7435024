/*
 * A list of languages, each with a code and a display name.
 */
using System;

[Serializable]
public class LangPackDto
{
    public LangPack[] langs;
}

[Serializable]
public class LangPack
{
    public string code;
    public string display;
}
