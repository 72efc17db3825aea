/*
 * Holds one model's viewing setup as an XML-serializable record: a model name, rotation angles
 * around x, y and z, a camera distance and a three-part clone position. Each property maps to an
 * XML attribute, so one entry reads as a single element with name, x, y, z, distance and ClonePosX
 * to ClonePosZ attributes.
 */
using UnityEngine;
using System.Xml.Serialization;

public class ModelAngleValueInfo
{
    #region 构造
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to create instances while reading, so
    /// this empty one must stay.
    /// </summary>
    public ModelAngleValueInfo()
    {

    }
    #endregion

    #region 属性
    [System.Xml.Serialization.XmlAttributeAttribute("name")]
    public string ModelName
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlAttributeAttribute("x")]
    public float XAngle
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlAttributeAttribute("y")]
    public float YAngle
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlAttributeAttribute("z")]
    public float ZAngle
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlAttributeAttribute("distance")]
    public float CamDistance
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlAttributeAttribute("ClonePosX")]
    public float ClonePosX
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlAttributeAttribute("ClonePosY")]
    public float ClonePosY
    {
        get;
        set;
    }

    [System.Xml.Serialization.XmlAttributeAttribute("ClonePosZ")]
    public float ClonePosZ
    {
        get;
        set;
    }
    #endregion
}
