// Stand-in for the Unity engine's objects: Object, GameObject, Component, Transform and
// MonoBehaviour, with a scene, copies of objects and the messages (Awake, OnEnable, Start, Update)
// that the engine sends. There are no assets: a prefab is a GameObject kept inactive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public enum HideFlags { None = 0, HideAndDontSave = 61 }

public class Object
{
  private static int nextInstanceID;
  private readonly int instanceID = ++nextInstanceID;
  internal bool destroyed;
  internal bool dontDestroyOnLoad;

  public virtual string name { get; set; }
  public HideFlags hideFlags;

  public int GetInstanceID() => instanceID;

  public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

  /// <summary>
  /// Copies the original's GameObject with its children and their components. References inside
  /// the copied hierarchy point at the copies; collections stay the copy's own.
  /// </summary>
  public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
  {
    var source = original as GameObject ?? ((Component)(Object)original).gameObject;
    var copies = new Dictionary<Object, Object>();
    var copy = source.CopyHierarchy(null, copies);
    copy.name = source.name + "(Clone)";
    foreach (var (from, to) in copies.Where(pair => pair.Key is Component and not Transform).ToList())
    {
      for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
      {
        foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          var value = field.GetValue(from);
          // Collections are skipped, and every other field is copied, private and non-serialized
          // ones too; Unity copies only serialized fields, lists and arrays included.
          if (value is IEnumerable and not string) continue;
          field.SetValue(to, value is Object reference && copies.TryGetValue(reference, out var inCopy) ? inCopy : value);
        }
      }
    }
    copy.transform.position = position;
    copy.transform.rotation = rotation;
    // The clone is always activated here; in Unity the clone of an inactive original, such as an
    // inactive prefab, stays inactive.
    copy.SetActive(true);
    return (T)copies[original];
  }

  /// <summary>
  /// Destroys a GameObject with its children at once.
  /// </summary>
  public static void Destroy(Object obj)
  {
    // Destroy here takes only GameObjects and removes them at once; Unity also destroys single
    // components and puts off destruction until the end of the current frame.
    var gameObject = (GameObject)obj;
    gameObject.transform.parent = null;
    foreach (var destroyed in gameObject.Hierarchy().ToList())
    {
      destroyed.destroyed = true;
      destroyed.components.ForEach(component => component.destroyed = true);
      GameObject.scene.Remove(destroyed);
    }
  }

  public static void DontDestroyOnLoad(Object target)
  {
    (target as GameObject ?? ((Component)target).gameObject).dontDestroyOnLoad = true;
  }

  public static T[] FindObjectsOfType<T>() where T : Object
  {
    return GameObject.scene.Where(gameObject => gameObject.activeInHierarchy).SelectMany(gameObject => gameObject.components.OfType<T>()).ToArray();
  }
}

public class GameObject : Object
{
  internal static readonly List<GameObject> scene = new();
  internal readonly List<Component> components = new();

  public GameObject(string name)
  {
    this.name = name;
    scene.Add(this);
    transform = (Transform)Attach(new Transform());
  }

  public Transform transform { get; }
  public bool activeSelf { get; private set; } = true;
  internal bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

  public void SetActive(bool value)
  {
    if (activeSelf == value) return;
    activeSelf = value;
    // Deactivating sends no OnDisable here, unlike Unity.
    if (activeInHierarchy) Enable();
  }

  private void Enable()
  {
    foreach (var component in components.ToList()) component.Enable();
    foreach (var child in transform.children.ToList())
    {
      if (child.gameObject.activeSelf) child.gameObject.Enable();
    }
  }

  public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

  public Component AddComponent(Type type)
  {
    var component = Attach((Component)Activator.CreateInstance(type, true));
    if (activeInHierarchy) component.Enable();
    return component;
  }

  private Component Attach(Component component)
  {
    component.gameObject = this;
    components.Add(component);
    return component;
  }

  public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

  public bool TryGetComponent<T>(out T component)
  {
    component = GetComponent<T>();
    return component != null;
  }

  internal IEnumerable<GameObject> Hierarchy()
  {
    return transform.children.SelectMany(child => child.gameObject.Hierarchy()).Prepend(this);
  }

  /// <summary>
  /// Copies this object and its children, inactive at the root, with new instances of their
  /// components (built by their constructors, fields not yet copied); each original is mapped to
  /// its copy.
  /// </summary>
  internal GameObject CopyHierarchy(Transform parent, Dictionary<Object, Object> copies)
  {
    var copy = new GameObject(name) { activeSelf = parent != null && activeSelf };
    copy.transform.parent = parent;
    copy.transform.position = transform.position;
    copy.transform.rotation = transform.rotation;
    copies[this] = copy;
    copies[transform] = copy.transform;
    foreach (var component in components.Where(component => component is not Transform))
    {
      copies[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
    }
    foreach (var child in transform.children.ToList()) child.gameObject.CopyHierarchy(copy.transform, copies);
    return copy;
  }
}

public class Component : Object
{
  private bool awake;
  internal bool started;

  public GameObject gameObject { get; internal set; }
  public Transform transform => gameObject.transform;

  public override string name
  {
    get => gameObject.name;
    set => gameObject.name = value;
  }

  public T GetComponent<T>() => gameObject.GetComponent<T>();

  public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

  public T GetComponentInChildren<T>(bool includeInactive)
  {
    var found = gameObject.Hierarchy().Where(child => includeInactive || child.activeInHierarchy).Select(child => child.GetComponent<T>());
    return found.FirstOrDefault(component => component != null);
  }

  internal void Enable()
  {
    if (!awake)
    {
      awake = true;
      SendMessage("Awake");
    }
    SendMessage("OnEnable");
  }

  /// <summary>
  /// Calls the method of that name without parameters, private ones and those of base classes too.
  /// </summary>
  internal void SendMessage(string methodName)
  {
    for (var type = GetType(); type != null; type = type.BaseType)
    {
      var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
      if (method == null) continue;
      method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
      return;
    }
  }
}

public class MonoBehaviour : Component
{
}

public class Transform : Component
{
  private Transform parentTransform;
  internal readonly List<Transform> children = new();

  /// <summary>
  /// A plain field, not tied to the parent; in Unity a child's world position follows its parent.
  /// </summary>
  public Vector3 position;
  public Quaternion rotation = Quaternion.identity;

  public Transform parent
  {
    get => parentTransform;
    set
    {
      parentTransform?.children.Remove(this);
      parentTransform = value;
      value?.children.Add(this);
    }
  }

  /// <summary>
  /// Searches direct children by exact name only; Unity's Find also accepts slash-separated paths.
  /// </summary>
  public Transform Find(string name) => children.FirstOrDefault(child => child.name == name);
}
