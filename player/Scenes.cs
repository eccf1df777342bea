using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scenes and prefabs, built as the engine would load them: every field that a script reads is
/// set; art is a blank placeholder.
/// </summary>
public static partial class Scenes
{
    static GameObject Obj(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Obj(name, parent, typeof(RectTransform), typeof(T)).GetComponent<T>();
    }

    static Button Button(string name, Transform parent, Action call)
    {
        Button button = Add<Button>(name, parent);
        button.onClick.AddListener(() => call());
        return button;
    }

    static Transform Camera()
    {
        GameObject cam = Obj("Main Camera", null, typeof(Camera));
        cam.tag = "MainCamera";
        return cam.transform;
    }

    /// <summary>Scene 1: the level creator, its eleven input fields, the ship toggle and two buttons.</summary>
    public static void LevelCreator()
    {
        Camera();
        Transform canvas = Obj("Canvas", null, typeof(RectTransform), typeof(Canvas)).transform;
        LevelCreator creator = Obj("LevelCreator", null).AddComponent<LevelCreator>();
        foreach (FieldInfo f in typeof(LevelCreator).GetFields().Where(f => f.FieldType == typeof(InputField)))
            f.SetValue(creator, Add<InputField>(f.Name, canvas));
        creator.ui_shipVisible = Add<Toggle>("ui_shipVisible", canvas);
        Button("Begin", canvas, creator.Begin);
        Button("Terminate", canvas, creator.Terminate);
    }
}
