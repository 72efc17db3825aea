using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BralaDor
{
    /// <summary>
    /// Marks a field bound on Initialize to the nearest child of the view's object named like the
    /// field: a GameObject or Transform field gets the child itself, a component
    /// field the child's component of that type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ViewFieldAttribute : Attribute
    {
        /// <summary>
        /// The child may be missing from the prefab: the field then stays null without a warning.
        /// </summary>
        public bool BreakLink { get; set; }

        /// <summary>
        /// Binds target's marked fields, of its type and base types, below root.
        /// </summary>
        public static void Bind(object target, GameObject root)
        {
            for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Transform child = null;
                    bool optional = false;
                    var viewField = field.GetCustomAttribute<ViewFieldAttribute>();
                    var treeField = field.GetCustomAttribute<ViewTreeFieldAttribute>();
                    var mainField = field.GetCustomAttribute<ViewMainFieldAttribute>();
                    if (viewField != null)
                    {
                        optional = viewField.BreakLink;
                        child = UnityUtility.FindDeep(root.transform, field.Name);
                    }
                    else if (treeField != null)
                    {
                        if (string.IsNullOrEmpty(treeField.Path))
                        {
                            child = UnityUtility.FindDeep(root.transform, field.Name);
                        }
                        else
                        {
                            Transform branch = root.transform.Find(treeField.Path);
                            child = branch != null ? UnityUtility.FindDeep(branch, field.Name) : null;
                        }
                    }
                    else if (mainField != null && mainField.FindByName)
                    {
                        child = UnityUtility.FindDeep(root.transform, field.Name);
                    }
                    else
                    {
                        continue;
                    }

                    object value = null;
                    if (child != null)
                    {
                        if (field.FieldType == typeof(GameObject))
                        {
                            value = child.gameObject;
                        }
                        else if (typeof(Component).IsAssignableFrom(field.FieldType))
                        {
                            value = child.GetComponent(field.FieldType);
                        }
                    }
                    if (value == null && !optional)
                    {
                        Debug.LogWarning(string.Format("{0}.{1}: no {2} named {1} below {3}", type.Name, field.Name, field.FieldType.Name, root.name));
                    }
                    field.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// Binds target's marked fields below the object held by its [ViewMainField] field.
        /// </summary>
        public static void Bind(object target)
        {
            for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetCustomAttribute<ViewMainFieldAttribute>() != null && field.GetValue(target) is GameObject root && root != null)
                    {
                        Bind(target, root);
                        return;
                    }
                }
            }
        }

    }

    /// <summary>
    /// Marks a field bound like [ViewField], below the child at Path when one is given
    /// (e.g. "ViewPanel/Viewport/Content").
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ViewTreeFieldAttribute : Attribute
    {
        public string Path { get; private set; }

        public ViewTreeFieldAttribute()
        {
        }

        public ViewTreeFieldAttribute(string path)
        {
            Path = path;
        }
    }

    /// <summary>
    /// Marks the field holding the object the other marked fields are found below. With
    /// findByName it is also bound by name like a [ViewField]; otherwise the class sets it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ViewMainFieldAttribute : Attribute
    {
        public bool FindByName { get; private set; }

        public ViewMainFieldAttribute(bool findByName)
        {
            FindByName = findByName;
        }
    }

    /// <summary>
    /// Implemented by classes whose marked fields are bound by name.
    /// </summary>
    public interface IAutomationField
    {
    }
}
