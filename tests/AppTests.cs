// What the app does, through the Player's scene and MainScript.bClick, with the portal stand-in that with-portal starts.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization=true)]

public class AppTests : IDisposable {

	/// <summary>
	/// Collects the console output, where Application.OpenURL prints "OpenURL: " lines for tests to
	/// search.
	/// </summary>
	StringWriter output=new StringWriter();
	/// <summary>
	/// Keeps the real Console.Out so that Dispose can put it back.
	/// </summary>
	TextWriter console=Console.Out;

	/// <summary>
	/// Store.paid and Store.receipts are static, so without this reset a purchase in one test would
	/// still count in the next one.
	/// </summary>
	public AppTests()
	{
		// Deleting the file makes PlayerPrefs.Load return an empty dictionary, so GetString gives
		// "" and GetInt gives 0 for every key, as on a first install.
		PlayerPrefs.DeleteAll();
		Store.paid=false;
		Store.receipts.Clear();
		Console.SetOut(output);
	}

	public void Dispose()
	{
		Console.SetOut(console);
	}

	// a start of the app, as a new process: the store is started anew too
	static Scene Start()
	{
		// Static fields outlive a Scene in a way a real process would not; setting this one to
		// null is what lets the next start set up the store anew.
		typeof(MyIAPManager).GetField("m_StoreController",BindingFlags.NonPublic|BindingFlags.Static).SetValue(null,null);
		var scene=new Scene();
		// Calls Start on each behaviour in the order Scene added them: MainScript, MyIAPManager,
		// then the two FadeScripts.
		scene.Start();
		return scene;
	}

	/// <summary>
	/// Saving a name and country before the start gives a returning user, which the tests show
	/// opens on ratepanel instead of settingspanel.
	/// </summary>
	static Scene Named()
	{
		PlayerPrefs.SetString("thename","Ann");
		PlayerPrefs.SetString("thecountry","NL");
		return Start();
	}

	/// <summary>
	/// Assertions compare this whole string, so an extra active panel or a change in order fails
	/// them; a panel under an inactive parent is not listed, because activeInHierarchy is checked.
	/// </summary>
	static string Panels(Scene scene)
	{
		return string.Join(" ",scene.ActivePanels().Select(o => o.name));
	}

	static string Text(Scene scene,string name)
	{
		return scene.objects[name].GetComponent<Text>().text;
	}

	static string[] Posted(string page)
	{
		string file=Path.Combine(Environment.GetEnvironmentVariable("portal_data"),page+".txt");
		return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
	}

	[Fact]
	public void StartUpShowsSettingsFirstThenRestoresThem()
	{
		var scene=Start();
		Assert.Equal("settingspanel",Panels(scene));
		Assert.Equal(192,scene.objects["namefield"].GetComponent<LayoutElement>().preferredHeight);
		Assert.Equal(192,scene.objects["feedbackbutton5"].GetComponent<LayoutElement>().minHeight);
		Assert.Equal(1,PlayerPrefs.GetInt("nrstarts"));

		// Saved before the second start so that the restored dropdown value can be checked.
		PlayerPrefs.SetInt("thediagnosis",2);
		scene=Named();
		Assert.Equal("ratepanel",Panels(scene));
		Assert.Equal("Ann",scene.main.namefield.text);
		Assert.Equal("NL",scene.main.countryfield.text);
		Assert.Equal(2,scene.main.diagnosisdropdown.value);
		Assert.Equal(2,PlayerPrefs.GetInt("nrstarts"));
	}

	[Fact]
	public void ContinueSavesSettings()
	{
		var scene=Start();
		scene.Enter("namefield=Ann");
		scene.Enter("countryfield=NL");
		scene.Enter("diagnosisdropdown=3");
		scene.Enter("continue");
		Assert.Equal("ratepanel",Panels(scene));
		Assert.Equal("Ann",PlayerPrefs.GetString("thename"));
		Assert.Equal("NL",PlayerPrefs.GetString("thecountry"));
		Assert.Equal(3,PlayerPrefs.GetInt("thediagnosis"));
		scene.Enter("settings");
		Assert.Equal("settingspanel",Panels(scene));
	}

	[Fact]
	public void TapCountsAndTheBubbleFades()
	{
		var scene=Named();
		scene.Enter("b1");
		scene.Enter("b1");
		// Frame sets Time.deltaTime to 0.5 before calling Update; after 0.6 s more, 1.1 s in
		// total, Show omits the bubble, because it prints it only while the alpha is above 0.
		scene.Frame(0.5f);
		Assert.Equal("I was limited by my EDS today +2",Text(scene,"button1text"));
		Assert.Contains("(+2)",scene.Show());
		Assert.Equal(0.5f,scene.objects["fadesphere"].GetComponent<MeshRenderer>().material.color.a,3);
		scene.Frame(0.6f);
		Assert.DoesNotContain("(+2)",scene.Show());
	}

	[Fact]
	public void CountGoesUpToTenAndBackDownToZero()
	{
		var scene=Named();
		// Ten taps reach +10; the eleventh gives +9, nine more reach 0, where the label has no
		// suffix, and the next tap counts up again.
		for (int i=0; i<10; i++) scene.Enter("b2");
		Assert.EndsWith(" +10",Text(scene,"button2text"));
		scene.Enter("b2");
		Assert.EndsWith(" +9",Text(scene,"button2text"));
		for (int i=0; i<9; i++) scene.Enter("b2");
		Assert.Equal("My EDS was not recognized by health care today",Text(scene,"button2text"));
		scene.Enter("b2");
		Assert.EndsWith(" +1",Text(scene,"button2text"));
	}

	[Fact]
	public void SubmitPostsTheRatingAndResets()
	{
		var scene=Named();
		scene.Enter("b3");
		// A NAME=VALUE line fills the input field; "submitAnyway" matches no object, so Enter
		// passes it to bClick.
		scene.Enter("freefield=a long day");
		scene.Enter("submitAnyway");
		Assert.Equal("okpanel",Panels(scene));
		// The whole posted line is compared, so field order and escaping count:
		// Uri.EscapeDataString turns "a long day" into a%20long%20day.
		Assert.Equal("thename=Ann&thecountry=NL&freetext=a%20long%20day&b1=0&b2=0&b3=1&b4=0&b5=0&ownsapp=0&thediagnosis=0",Posted("rate").Last());
		Assert.Equal("My pain just reminded me of my EDS",Text(scene,"button3text"));
		Assert.Equal("",scene.main.freefield.text);
	}

	[Fact]
	public void SubmitWhileNotOwnedOffersThePurchaseAndPostsNothing()
	{
		var scene=Named();
		int before=Posted("rate").Length;
		scene.Enter("submit");
		Assert.Equal("purchasepanel",Panels(scene));
		Assert.Equal(before,Posted("rate").Length);
		Assert.Equal(0,PlayerPrefs.GetInt("nrposts"));
	}

	[Fact]
	public void FailedPostsShowTheFailPanelAndKeepState()
	{
		// With nrstarts at 2 this start asks a question, so feedback1 has something to answer
		// later, once posts fail.
		PlayerPrefs.SetInt("nrstarts",2);
		var scene=Named();
		IWebProxy proxy=HttpClient.DefaultProxy;
		HttpClient.DefaultProxy=new WebProxy("http://127.0.0.1:1");
		try {
			scene.Enter("b1");
			scene.Enter("submitAnyway");
			Assert.Equal("failpanel",Panels(scene));
			Assert.EndsWith(" +1",Text(scene,"button1text"));
			scene.Enter("feedback1");
			Assert.Equal(0,PlayerPrefs.GetInt("nrAnsweredQuestions"));
		}
		finally {
			HttpClient.DefaultProxy=proxy;
		}
	}

	[Fact]
	public void PaidPurchaseOwnsTheAppAndSubmits()
	{
		var scene=Named();
		scene.Enter("b4");
		scene.Enter("submit");
		// Set only after submit has shown the purchase panel, so that just the unlock click is
		// paid.
		Store.paid=true;
		int before=Posted("addpurchase").Length;
		scene.Enter("unlock");
		Assert.Equal("okpanel",Panels(scene));
		Assert.Equal(1,PlayerPrefs.GetInt("ownsapp"));
		Assert.Equal(before+1,Posted("addpurchase").Length);
		Assert.Contains("b4=1&b5=0&ownsapp=1",Posted("rate").Last());
		Assert.Contains("ProcessPurchase: PASS. Product: '100_gold_coins'",Text(scene,"debugtext"));

		// Store.receipts is static and holds the bought product, so the new start still finds a
		// receipt and ownsapp stays 1. In the unpaid test, a saved 1 with no receipt drops to 0.
		Start();
		Assert.Equal(1,PlayerPrefs.GetInt("ownsapp"));
	}

	[Fact]
	public void UnpaidPurchaseFailsAndLeavesTheAppNotOwned()
	{
		PlayerPrefs.SetInt("ownsapp",1);
		var scene=Named();
		Assert.Equal(0,PlayerPrefs.GetInt("ownsapp"));
		scene.Enter("submit");
		scene.Enter("unlock");
		Assert.Equal("purchasepanel",Panels(scene));
		Assert.Equal(0,PlayerPrefs.GetInt("ownsapp"));
		Assert.Contains("OnPurchaseFailed: FAIL. Product: '100_gold_coins'",Text(scene,"debugtext"));
	}

	[Fact]
	public void MenuShowsPanelsAndOpensTheSite()
	{
		var scene=Named();
		scene.Enter("menu");
		Assert.Equal("menupanel",Panels(scene));
		scene.Enter("notalone");
		Assert.Equal("notalonepanel",Panels(scene));
		scene.Enter("emergencies");
		Assert.Equal("emergencypanel",Panels(scene));
		scene.Enter("web");
		scene.Enter("web2");
		Assert.Contains("OpenURL: http://ratings-portal.example/?ticket=",output.ToString());
		Assert.Contains("OpenURL: http://ratings-portal.example/about/",output.ToString());
	}

	[Fact]
	public void LinksAreShownAndSentByEmailAndSMS()
	{
		var scene=Named();
		scene.Enter("links");
		Assert.Equal("linkspanel",Panels(scene));
		Assert.StartsWith("The Ehlers-Danlos Society: https://www.ehlers-danlos.com/\n",Text(scene,"linkstext"));
		scene.Enter("SendEmail");
		scene.Enter("SendSMS");
		Assert.Contains("OpenURL: mailto:?subject=Some Ehlers-Danlos Syndrome (EDS) information&body=The%20Ehlers-Danlos%20Society%3A",output.ToString());
		Assert.Contains("OpenURL: sms:?body=The%20Ehlers-Danlos%20Society%3A",output.ToString());
	}

	[Fact]
	public void WhatToSayIsShownAndASuggestionPosted()
	{
		var scene=Named();
		scene.Enter("whattosay");
		Assert.StartsWith("\"I have Ehlers-Danlos Syndrome.",Text(scene,"whattosaytext"));
		scene.Enter("suggestioninput=Say less");
		scene.Enter("suggestsaying");
		// The message panel opens on top of whattosaypanel, and messageok closes only the message.
		Assert.Equal("whattosaypanel messagepanel",Panels(scene));
		Assert.StartsWith("Thank you for your suggestion!",Text(scene,"messagetext"));
		Assert.Equal("message=Say%20less",Posted("postsuggestion").Last());
		scene.Enter("messageok");
		Assert.Equal("whattosaypanel",Panels(scene));
	}

	[Fact]
	public void LeavingOpensThePageAndClosesThePanel()
	{
		var scene=Named();
		scene.Enter("emergencies");
		// This only shows the leaving panel; the page opens after "leaving" is clicked.
		scene.Enter("gotoemergencycard");
		Assert.Equal("emergencypanel leavingpanel",Panels(scene));
		Assert.DoesNotContain("OpenURL",output.ToString());
		scene.Enter("leaving");
		Assert.Equal("emergencypanel",Panels(scene));
		Assert.Contains("OpenURL: http://ratings-portal.example/emergencycard.php",output.ToString());
	}

	[Fact]
	public void EveryThirdStartAsksTheNextQuestion()
	{
		// The first test shows each start adding 1 to nrstarts, so starting from 2 makes this the
		// third start.
		PlayerPrefs.SetInt("nrstarts",2);
		var scene=Named();
		Assert.Equal("feedbackpanel",Panels(scene));
		Assert.Equal("How often did your EDS keep you from work or school this week?",Text(scene,"questiontext"));
		Assert.Equal("Every day",Text(scene,"feedback5"));
		Assert.False(scene.main.freefeedback.gameObject.activeSelf);
		scene.Enter("feedback3");
		Assert.Equal("ratepanel",Panels(scene));
		Assert.Equal("questionid=1&freefeedback=A%20few%20times",Posted("postfeedback").Last());
		Assert.Equal(1,PlayerPrefs.GetInt("nrAnsweredQuestions"));
	}

	[Fact]
	public void QuestionRules()
	{
		// no question left: the panel stays as it was
		PlayerPrefs.SetInt("nrstarts",2);
		// getquestion.php returns "" for an id past the last question, so no question panel opens.
		PlayerPrefs.SetInt("nrAnsweredQuestions",99);
		Assert.Equal("ratepanel",Panels(Named()));

		// a free-text question posts what was typed; unused answers are hidden
		PlayerPrefs.SetInt("nrstarts",5);
		// Starting from nrstarts 5 makes this the sixth start; with 2 answered, question 3 is
		// asked.
		PlayerPrefs.SetInt("nrAnsweredQuestions",2);
		var scene=Start();
		Assert.Equal("SUBMIT",Text(scene,"feedback1"));
		Assert.False(scene.main.feedbackbutton2.gameObject.activeSelf);
		Assert.True(scene.main.freefeedback.gameObject.activeSelf);
		scene.Enter("freefeedback=A printed card");
		scene.Enter("feedback1");
		Assert.Equal("questionid=3&freefeedback=A%20printed%20card",Posted("postfeedback").Last());
		Assert.Equal(3,PlayerPrefs.GetInt("nrAnsweredQuestions"));
	}
}
