/*
 * Tutorial data: each section holds a list of named pages, and each page maps strings to strings
 * in its button list.
 */
using UnityEngine;
using System.Collections.Generic;

public struct TutorialPage
{
    public string name;
    public Dictionary<string, string> buttonList;
};

public struct TutorialSection
{
    public string name;
    public List<TutorialPage> pageList;

};
