// Stand-in for the Unity engine: only the members that the scripts call, each doing its plain
// work. It renders nothing, and there is no GPU: compute values and Dispatch do nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public class GameObject
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf = true;

        public GameObject()
        {
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in gameObject.components)
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                // A method found on no component is skipped silently, while Unity by default logs
                // an error.
                method?.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
            }
        }
    }

    public class MonoBehaviour : Component
    {
        // Runs the routine to its end at once.
        public void StartCoroutine(IEnumerator routine)
        {
            // Unity pauses at each yield, such as WaitForEndOfFrame until the frame ends; here no
            // yield delays anything.
            while (routine.MoveNext())
            {
            }
        }
    }

    public class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Vector3 localEulerAngles;
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent)
        {
            // Unity also detaches the object from its old parent; this only appends to the new
            // parent's children.
            parent.children.Add(this);
        }
    }

    // Looks along +z from its position.
    public class Camera : Component
    {
        public static Camera main;
        public float fieldOfView = 60f;
        public int pixelWidth = 800;
        public int pixelHeight = 600;

        public Camera()
        {
            // Camera.main is the last camera built, not Unity's first enabled camera tagged
            // MainCamera.
            main = this;
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float k = 2f * MathF.Tan(fieldOfView * MathF.PI / 360f) / pixelHeight;
            return new Ray(transform.position, new Vector3((pos.x - pixelWidth / 2f) * k, (pos.y - pixelHeight / 2f) * k, 1f));
        }
    }

    public class Animator : Component
    {
        public string state;

        public void Play(string stateName, int layer)
        {
            state = stateName;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseButton;
        public static bool mouseButtonDown;

        /// <summary>
        /// The button index is ignored, so every button reads one flag; in Unity, 0, 1 and 2 are
        /// separate buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => mouseButton;
        public static bool GetMouseButtonDown(int button) => mouseButtonDown;
    }

    public static class Time
    {
        public static float deltaTime = 1f / 60f;
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }
    }

    public class Mesh
    {
    }

    public class Material
    {
    }

    public class WaitForEndOfFrame
    {
    }

    public class TextAsset
    {
        public readonly string text;

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 left => new Vector3(-1f, 0f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt(Dot(a - b, a - b));
        /// <summary>
        /// A zero vector gives NaN here, where Unity returns the zero vector.
        /// </summary>
        public static Vector3 Normalize(Vector3 v) => v * (1f / MathF.Sqrt(Dot(v, v)));

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector4
    {
        public float x, y, z, w;
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    // Nothing multiplies by it here: there is no renderer and no GPU.
    public struct Matrix4x4
    {
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4();
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = Vector3.Normalize(direction);
        }

        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString() => $"RGBA({r:F2}, {g:F2}, {b:F2}, {a:F2})";
    }

    public class ComputeBuffer
    {
        public int count { get; }

        public ComputeBuffer(int count, int stride)
        {
            this.count = count;
        }

        public void Release()
        {
        }
    }

    // Made from the shader's text; knows its kernels by their #pragma kernel lines.
    public class ComputeShader
    {
        readonly List<string> kernels = new List<string>();

        public ComputeShader(string source)
        {
            foreach (Match match in Regex.Matches(source, @"#pragma kernel (\w+)"))
            {
                kernels.Add(match.Groups[1].Value);
            }
        }

        public int FindKernel(string name)
        {
            int index = kernels.IndexOf(name);
            if (index < 0) throw new ArgumentException("Kernel " + name + " not found");
            return index;
        }

        public void SetInt(string name, int value)
        {
        }

        public void SetMatrix(string name, Matrix4x4 value)
        {
        }

        public void SetBuffer(int kernel, string name, ComputeBuffer buffer)
        {
        }

        public void Dispatch(int kernel, int x, int y, int z)
        {
        }
    }
}

namespace UnityEngine.UI
{
    public class Toggle : MonoBehaviour
    {
        /// <summary>
        /// Setting it fires no onValueChanged, unlike Unity's Toggle.
        /// </summary>
        public bool isOn;
    }
}

namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
    }
}
