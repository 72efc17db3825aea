/*
 * Plain data holders for slider values, two-value slider records, lore-source rows mapped to
 * storage through SQLObject, and per-student study scores.
 */
using System;
using UnityEngine;
using BralaDor;
using RabbitSQLite;
using System.Collections.Generic;

namespace ObvaZa
{
public class SliderItemInfo
{
    public float value;
    public string name;
}

public class DoubleSliderItemInfo
{
    public float heighestValue;
    public float equalValue;
    public string classname;
}


public class LoreSourceInfo:SQLObject
{
    public int TaskID;
    public int TaskTypeID;
    public int LorePointID;
    public int SourceTypeID;

    /// <summary>
    /// Marked NonSerialized, so serializers that honor the attribute skip this list.
    /// </summary>
    [NonSerialized]
    public List<LoreSourceInfo> array;

}

public class StudentStudy
{
    public int Uid;
    public int LorePoint;
    public int SourceTypeID;
    public float Score;
    public int Cid;
}

}
