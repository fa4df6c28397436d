// The host's part of Unity for this app: builds, in code, what the app's scene holds and wires it as the Inspector
// does, calls Start and Update as the engine does, and turns typed lines into typing and clicks. Program.cs and the
// tests use it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class Scene {

	// which object stands on which panel or button
	static string layout="settingspanel:namefield,countryfield,diagnosisdropdown;"
		+"ratepanel:button1text,button2text,button3text,button4text,button5text,freefield;purchasepanel:debugtext;"
		+"feedbackpanel:questiontext,freefeedback,feedbackbutton1,feedbackbutton2,feedbackbutton3,feedbackbutton4,feedbackbutton5;"
		+"feedbackbutton1:feedback1;feedbackbutton2:feedback2;feedbackbutton3:feedback3;feedbackbutton4:feedback4;feedbackbutton5:feedback5;"
		+"whattosaypanel:whattosaytext,suggestioninput;linkspanel:linkstext;messagepanel:messagetext";

	public MainScript main;
	public Dictionary<string,GameObject> objects=new Dictionary<string,GameObject>();
	List<MonoBehaviour> behaviours=new List<MonoBehaviour>();

	public Scene()
	{
		var app=new GameObject("app");
		// MainScript is added first, so Call runs its Start and Update before MyIAPManager's and
		// the FadeScripts'.
		main=(MainScript)Add(app,typeof(MainScript));
		Add(app,typeof(MyIAPManager));

		// an object for each public field of MainScript
		foreach (FieldInfo f in typeof(MainScript).GetFields()) {
			var go=new GameObject(f.Name);
			objects[f.Name]=go;
			// A GameObject field gets the new object itself; any other field gets a new component
			// of the field's type.
			f.SetValue(main,f.FieldType==typeof(GameObject) ? go : (object)go.AddComponent(f.FieldType));
			if (f.FieldType==typeof(Button) || f.FieldType==typeof(InputField) || f.FieldType==typeof(Dropdown)) {
				// The tests read preferredHeight and minHeight from these.
				go.AddComponent(typeof(LayoutElement));
			}
		}
		// fadetext and fadesphere must be public fields of MainScript, or this lookup throws.
		objects["fadetext"].AddComponent(typeof(TextMesh));
		foreach (string n in new string[]{"fadetext","fadesphere"}) {
			objects[n].AddComponent(typeof(MeshRenderer));
			Add(objects[n],typeof(FadeScript));
		}

		// Each group is parent:child,child. An unknown name throws, and an object listed twice
		// keeps the last parent given.
		foreach (string group in layout.Split(';')) {
			string[] p=group.Split(':');
			foreach (string child in p[1].Split(',')) objects[child].transform.parent=objects[p[0]].transform;
		}
	}

	MonoBehaviour Add(GameObject go,Type t)
	{
		var b=(MonoBehaviour)go.AddComponent(t);
		behaviours.Add(b);
		return b;
	}

	public void Start()
	{
		Call("Start");
	}

	public void Frame(float deltaTime)
	{
		Time.deltaTime=deltaTime;
		Call("Update");
	}

	void Call(string method)
	{
		foreach (MonoBehaviour b in behaviours) {
			// Private methods are found too. A behaviour without the method is skipped.
			MethodInfo m=b.GetType().GetMethod(method,BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			if (m!=null) m.Invoke(b,null);
		}
	}

	// NAME=VALUE types into an input field or chooses in the dropdown; any other line clicks the button whose argument it is
	public void Enter(string line)
	{
		int i=line.IndexOf('=');
		GameObject go;
		// A line with no '=', one starting with '=', or an unknown name before it, goes to bClick
		// whole. So does one naming an object with neither a field nor a dropdown.
		if (i>0 && objects.TryGetValue(line.Substring(0,i),out go)) {
			string v=line.Substring(i+1);
			var field=go.GetComponent<InputField>();
			var dropdown=go.GetComponent<Dropdown>();
			if (field!=null) {
				field.text=v;
				return;
			}
			if (dropdown!=null) {
				// A value that is not a number sets 0.
				int.TryParse(v,out dropdown.value);
				return;
			}
		}
		main.bClick(line);
	}

	public IEnumerable<GameObject> ActivePanels()
	{
		return objects.Values.Where(o => o.name.EndsWith("panel") && o.activeInHierarchy);
	}

	// each active panel with what stands on it, and the "+n" bubble while it shows
	public string Show()
	{
		var s=new StringBuilder();
		foreach (GameObject panel in ActivePanels()) {
			s.AppendLine("["+panel.name+"]");
			Describe(panel.transform,s);
		}
		var fade=objects["fadetext"];
		// The bubble shows only while fadetext's alpha is above 0.
		if (fade.GetComponent<MeshRenderer>().material.color.a>0) s.AppendLine("("+fade.GetComponent<TextMesh>().text+")");
		return s.ToString();
	}

	void Describe(Transform parent,StringBuilder s)
	{
		// A hidden child is left out with everything below it. Every line of a Text is indented,
		// so "a\nb" gives "  a" and "  b".
		foreach (GameObject o in objects.Values.Where(o => o.transform.parent==parent && o.activeSelf)) {
			var text=o.GetComponent<Text>();
			var field=o.GetComponent<InputField>();
			var dropdown=o.GetComponent<Dropdown>();
			if (text!=null) s.AppendLine("  "+text.text.Replace("\n","\n  "));
			if (field!=null) s.AppendLine("  "+o.name+": "+field.text);
			if (dropdown!=null) s.AppendLine("  "+o.name+": "+dropdown.value);
			Describe(o.transform,s);
		}
	}
}
