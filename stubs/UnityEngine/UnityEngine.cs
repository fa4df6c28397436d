// Stand-in for the Unity engine (UnityEngine.dll): only the members that the app's scripts call, doing their work
// plainly on this machine. The host's part (the scene, Start, Update, clicks) is example/Player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine {

	public class Object {

		internal static List<GameObject> all=new List<GameObject>();

		// active objects only, in an array of the asked type
		public static Object[] FindObjectsOfType(Type t)
		{
			var found=all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(t.IsInstanceOfType).ToArray();
			var a=Array.CreateInstance(t,found.Length);
			Array.Copy(found,a,found.Length);
			return (Object[])a;
		}
	}

	public class GameObject : Object {

		public string name;
		public bool activeSelf=true;
		public Transform transform;
		internal List<Component> components=new List<Component>();

		public GameObject(string name)
		{
			this.name=name;
			transform=(Transform)AddComponent(typeof(Transform));
			all.Add(this);
		}

		public bool activeInHierarchy { get { return activeSelf && (transform.parent==null || transform.parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool a)
		{
			// No OnEnable or OnDisable runs, unlike Unity.
			activeSelf=a;
		}

		public Component AddComponent(Type t)
		{
			// No Awake or OnEnable runs on the new component, unlike Unity's AddComponent.
			var c=(Component)Activator.CreateInstance(t);
			c.gameObject=this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}
	}

	public class Component : Object {

		public GameObject gameObject { get; internal set; }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Transform : Component {
		public Vector3 localScale=new Vector3(1,1,1);
		public Transform parent;
	}

	public class MonoBehaviour : Component {

		// every yield of the scripts waits for a WWW that is already done, so the routine runs to its end at once
		public void StartCoroutine(IEnumerator routine)
		{
			while (routine.MoveNext()) {}
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class Camera : Component {}

	public class TextMesh : Component {
		public string text="";
	}

	public class MeshRenderer : Component {
		public Material material=new Material();
	}

	public class Material {
		public Color color=new Color(1,1,1,1);
	}

	public struct Color {
		public float r,g,b,a;

		public Color(float r,float g,float b,float a)
		{
			this.r=r; this.g=g; this.b=b; this.a=a;
		}
	}

	public struct Vector3 {
		public float x,y,z;

		public Vector3(float x,float y,float z)
		{
			this.x=x; this.y=y; this.z=z;
		}

		public static Vector3 operator*(Vector3 v,float f)
		{
			return new Vector3(v.x*f,v.y*f,v.z*f);
		}
	}

	public static class Mathf {
		public static float Min(float a,float b) { return Math.Min(a,b); }
	}

	public static class Time {
		public static float deltaTime;	// set by the host each frame
	}

	public static class Screen {
		public static int height=1920;	// a phone's
	}

	public static class Random {
		static System.Random r=new System.Random();

		public static int Range(int min,int max) { return r.Next(min,max); }
	}

	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public enum RuntimePlatform { OSXPlayer, IPhonePlayer, LinuxPlayer }

	public static class Application {

		public static RuntimePlatform platform=RuntimePlatform.LinuxPlayer;

		// no browser or phone here: it prints the address that it would open
		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: "+url);
		}
	}

	// kept in a small file in the folder the app runs in, so that the next start reads what the last one saved
	public static class PlayerPrefs {

		static string path="PlayerPrefs.json";

		static Dictionary<string,string> Load()
		{
			return File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string,string>>(File.ReadAllText(path)) : new Dictionary<string,string>();
		}

		public static string GetString(string key)
		{
			string v;
			return Load().TryGetValue(key,out v) ? v : "";
		}

		public static int GetInt(string key)
		{
			int i;
			int.TryParse(GetString(key),out i);
			return i;
		}

		public static void SetString(string key,string value)
		{
			var d=Load();
			d[key]=value;
			// Every set writes the file at once, unlike Unity, which writes on Save or quit.
			File.WriteAllText(path,JsonSerializer.Serialize(d));
		}

		public static void SetInt(string key,int value) { SetString(key,value.ToString()); }

		public static void DeleteAll() { File.Delete(path); }
	}

	public class WWWForm {

		internal List<KeyValuePair<string,string>> fields=new List<KeyValuePair<string,string>>();

		public void AddField(string name,string value)
		{
			fields.Add(new KeyValuePair<string,string>(name,value));
		}

		public void AddField(string name,int value) { AddField(name,value.ToString()); }
	}

	// a GET, or a form POST when a form is given, done before the constructor returns; HttpClient honours http_proxy
	public class WWW {

		public string text="";
		public string error;

		public WWW(string url,WWWForm form=null)
		{
			try {
				var client=new HttpClient();
				var r=form==null ? client.GetAsync(url).Result : client.PostAsync(url,new FormUrlEncodedContent(form.fields)).Result;
				text=r.Content.ReadAsStringAsync().Result;
				if (!r.IsSuccessStatusCode) error=(int)r.StatusCode+" "+r.ReasonPhrase;
			}
			catch (Exception e) {
				error=e.GetBaseException().Message;
			}
		}
	}
}
