/*
 * Runs a panel-based rating screen driven by string keys that UI buttons pass to bClick. Start
 * resizes every button, input field and dropdown to a tenth of the screen height, restores saved
 * settings and counters from PlayerPrefs, and opens either the settings panel or the rating panel.
 * Most panel switches call hideAll first so only one main panel shows; the leaving and message
 * panels are layered over the current one instead. Taps on five statement buttons build counts
 * that PostData sends as a form. Submitting is gated by the "ownsapp" preference that MyIAPManager
 * writes after a store initialization or purchase.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;


public class MainScript : MonoBehaviour {

	/// <summary>
	/// Tap counts for the five statement buttons; each moves between 0 and 10.
	/// </summary>
	int b1,b2,b3,b4,b5;
	/// <summary>
	/// Step each next tap adds, +1 or -1. Example: taps take b1 from 0 up to 10, which sets d1 to
	/// -1, so the eleventh tap gives 9; reaching 0 sets d1 back to +1.
	/// </summary>
	int d1=1,d2=1,d3=1,d4=1,d5=1;

	String thename;
	String thecountry;
	String postDataURL = "http://ratings-portal.example/rate.php";
	String webURL = "http://ratings-portal.example/";
	String webURL2 = "http://ratings-portal.example/about/";
	String leavingURL;
	/// <summary>
	/// Incremented in submit before the request is sent, so failed posts are counted too.
	/// </summary>
	int nrposts;
	/// <summary>
	/// Launch count, stored by checkNrStarts and checked by the feedback branch of bClick.
	/// </summary>
	int nrstarts;

	public GameObject feedbackpanel,settingspanel,ratepanel,okpanel,failpanel,purchasepanel,waitpanel,menupanel,whattosaypanel,linkspanel,notalonepanel,emergencypanel,leavingpanel,messagepanel;
	public Text debugtext;
	public GameObject fadetext,fadesphere;
	public Camera fadecamera;
	public InputField freefield;
	public InputField namefield;
	public InputField countryfield;
	public InputField suggestioninput;
	public Dropdown diagnosisdropdown;

	public Text button1text,button2text,button3text,button4text,button5text;
	
	public Text questiontext,linkstext,whattosaytext;
	public Text messagetext;
	public InputField freefeedback;
	public Button feedbackbutton1,feedbackbutton2,feedbackbutton3,feedbackbutton4,feedbackbutton5;
	public Text feedback1,feedback2,feedback3,feedback4,feedback5;

	// Use this for initialization

	void Start () {
		
		// FindObjectsOfType returns only active objects, so every panel is activated first;
		// otherwise controls on hidden panels would keep their old height.
		showAll();


		// Screen.height/10 is integer division before the float conversion: 1925 gives 192, not
		// 192.5.
		float buttonheight=Screen.height/10;
		var buttons = FindObjectsOfType(typeof(Button)) as Button[];
		
		foreach (Button button in buttons) {
			// A control without a LayoutElement throws here; the catch logs it and the loop moves
			// on to the next control.
			try {
				button.GetComponent<LayoutElement>().preferredHeight=buttonheight;
				button.GetComponent<LayoutElement>().minHeight=buttonheight;
				Debug.Log("Set height to "+buttonheight);
			}
			catch(System.Exception exc) {
				Debug.Log(button.ToString());
				Debug.Log(exc.ToString());
			}
			
		}
		
		
		var inputfields = FindObjectsOfType(typeof(InputField)) as InputField[];
		
		foreach (InputField inputfield in inputfields) {
			try {
				inputfield.GetComponent<LayoutElement>().preferredHeight=buttonheight;
				inputfield.GetComponent<LayoutElement>().minHeight=buttonheight;
			}
			catch(System.Exception exc) {
				Debug.Log(inputfield.ToString());
				Debug.Log(exc.ToString());
			}
			
		}
		
		
		var dropdowns = FindObjectsOfType(typeof(Dropdown)) as Dropdown[];
		
		foreach (Dropdown dropdown in dropdowns) {
			try {
				dropdown.GetComponent<LayoutElement>().preferredHeight=buttonheight;
				dropdown.GetComponent<LayoutElement>().minHeight=buttonheight;
			}
			catch(System.Exception exc) {
				Debug.Log(dropdown.ToString());
				Debug.Log(exc.ToString());
			}
			
		}
		
		// PlayerPrefs returns an empty string or 0 for missing keys, so on first launch the name
		// and country are empty and the diagnosis index is 0.
		thename=PlayerPrefs.GetString("thename");
		thecountry=PlayerPrefs.GetString("thecountry");
		diagnosisdropdown.value=PlayerPrefs.GetInt("thediagnosis");
		nrposts=PlayerPrefs.GetInt("nrposts");
		print(nrposts);
				
		if (thename!=String.Empty) namefield.text=thename;
		
		if (thecountry!=String.Empty) countryfield.text=thecountry;
		
		// Settings open only when both saved values are empty; if either was saved, the rating
		// panel opens.
		if ((thename==String.Empty)&(thecountry==String.Empty)) {
			showSettings();
		}
		else {
			showRatepanel();
		}

		// Makes the fade sphere and text invisible at launch; FadeScript then keeps the alpha
		// clamped at 0 until SetFadeText raises it.
		fadesphere.GetComponent<FadeScript>().SetAlpha(0);
		fadetext.GetComponent<FadeScript>().SetAlpha(0);

		// Index 0 matches no counter, so this only writes the initial button labels.
		addTap(0);

		// Runs after the first panel is chosen, so a fetched question can replace that panel later
		// when getQuestion finishes.
		checkNrStarts();
	}
	
	void Update () {
		
	}
	
	void OnGUI () {
			
	}
	
	/// <summary>
	/// Scales the sphere by (0.5 + 0.05*s)*4: s=0 gives 2, s=1 gives 2.2, s=10 gives 4. Setting
	/// alpha to 1 restarts FadeScript's fade, which at 1 per second hides the sphere and text after
	/// about a second.
	/// </summary>
	void SetFadeText(int s)
	{
		
		Vector3 sizev=new Vector3(0.5f+0.5f*s/10.0f,0.5f+0.5f*s/10.0f,0.5f+0.5f*s/10.0f);
		sizev*=4.0f;
		fadesphere.transform.localScale=sizev;
		fadetext.GetComponent<TextMesh>().text="+"+s;
		fadesphere.GetComponent<FadeScript>().SetAlpha(1);
		fadetext.GetComponent<FadeScript>().SetAlpha(1);
	}
	
	/// <summary>
	/// Applies one tap to counter i, then rebuilds all five labels and updates the step directions.
	/// </summary>
	void addTap(int i)
	{
		if (i==1) {
			b1+=d1;
			SetFadeText(b1);
		}
		if (i==2) {
			b2+=d2;
			SetFadeText(b2);
		}
		if (i==3) {
			b3+=d3;
			SetFadeText(b3);
		}
		
		if (i==4) {
			b4+=d4;
			SetFadeText(b4);			
		}
		
		if (i==5) {
			b5+=d5;
			SetFadeText(b5);
		}
		
		// Suffixes stay empty for zero counts, so an untapped button shows its bare label.
		String a=String.Empty, bb=String.Empty, c=String.Empty, d=String.Empty, e=String.Empty;
		
		if (b1>0) a=" +"+b1;
		if (b2>0) bb=" +"+b2;
		if (b3>0) c=" +"+b3;
		if (b4>0) d=" +"+b4;
		if (b5>0) e=" +"+b5;
		
		// Directions flip after the increment, so a value of 10 is still shown and the next tap
		// lowers it.
		if (b1==10) d1=-1;
		if (b2==10) d2=-1;
		if (b3==10) d3=-1;
		if (b4==10) d4=-1;
		if (b5==10) d5=-1;
	
		if (b1==0) d1=1;
		if (b2==0) d2=1;
		if (b3==0) d3=1;
		if (b4==0) d4=1;
		if (b5==0) d5=1;

		button1text.text="I was limited by my EDS today"+a;			
		button2text.text="My EDS was not recognized by health care today"+bb;	
		button3text.text="My pain just reminded me of my EDS"+c;		
		button4text.text="My EDS stopped me from joining my friends"+d;		
		button5text.text="My EDS stopped me from spending time with my family"+e;			
	}
	
	/// <summary>
	/// Each key is tested in sequence rather than with else-if. Keys containing "feedback" go
	/// through Contains, so feedback1 to feedback5 share one branch.
	/// </summary>
	public void bClick(String s) {

		print("Button clicked: "+s);
		
		if (s=="web") {
			Application.OpenURL(webURL+"?ticket="+UnityEngine.Random.Range(0,99999));
		}
		if (s=="web2") {
			Application.OpenURL(webURL2);
		}
		if (s=="submit") {
			// An "ownsapp" value of 0, which is also the default when the key was never set, leads
			// to the purchase offer instead of a post.
			submit(PlayerPrefs.GetInt("ownsapp"));
		}
		if (s=="submitAnyway") {
			submit(1);
		}
		if (s=="menu") {
			showMenu();
		}
		if (s=="links") {
			showLinks();
		}
		if (s=="whattosay") {
			showWhattosay();
		}
		if (s=="settings") {
			showSettings();
		}
		if (s=="continue") {
			showRatepanel();			
		}
		if (s=="notalone") {
			showNotalone();
		}
		if (s=="emergencies") {
			showEmergencies();
		}
		if (s=="SendEmail") {
			SendEmail();
		}
		if (s=="SendSMS") {
			SendSMS();
		}
		// The panel changes at once without waiting for the post. When the app is on its first
		// launch, settings open instead of the rating panel.
		if (s.Contains("feedback")) {
			StartCoroutine(PostFeedback(s));
			if (nrstarts==1) {
				showSettings();
			} else {
			showRatepanel();
			}
		}
		if (s=="unlock") {
			unlockPurchase();
		}
		if (s=="b1") {
			addTap(1);
		}
		if (s=="b2") {
			addTap(2);
		}
		if (s=="b3") {
			addTap(3);
		}
		if (s=="b4") {
			addTap(4);
		}
		if (s=="b5") {
			addTap(5);
		}
		if (s=="gotoinspire") {
			LeaveApp("https://www.inspire.com/groups/ehlers-danlos-syndromes-and-related-disorders/");
		}
		if (s=="gotoemergencyinfo") {
			LeaveApp("http://ratings-portal.example/emergencyinfo.php");
		}
		if (s=="gotovascularemergencyinfo") {
			LeaveApp("http://ratings-portal.example/emergencyinfo_vascular.php");
		}
		if (s=="gotoemergencycard") {
			LeaveApp("http://ratings-portal.example/emergencycard.php");
		}
		// Opens the URL that LeaveApp stored and closes the confirmation overlay.
		if (s=="leaving") {
			Application.OpenURL(leavingURL);
			leavingpanel.SetActive(false);
		}		
		if (s=="messageok") {
			messagepanel.SetActive(false);
		}
				
		if (s=="suggestsaying") {
			SubmitSaying();
		}
	
	}
	
	/// <summary>
	/// With skipoffer 0 only the purchase panel is shown. Any other value counts the post, saves
	/// the count, and starts PostData.
	/// </summary>
	public void submit(int skipoffer)
	{
		
		if (skipoffer==0) {
			offerPurchase(); 
			return;
		}
		
		nrposts+=1;
		PlayerPrefs.SetInt("nrposts",nrposts);
		
		print("Submitting to PHP!");
		print(b1+", "+b2+", "+b3+", "+b4+", "+b5+", "+freefield.text);
		StartCoroutine(PostData());
	}
	
	/// <summary>
	/// After the reset, addTap(0) clears the label suffixes and, because every count is 0, sets
	/// every step back to +1.
	/// </summary>
	void resetTaps()
	{
		b1=0;
		b2=0;
		b3=0;
		b4=0;
		b5=0;
		addTap(0);
	}

	void showAll()
	{
		settingspanel.SetActive(true);		
		ratepanel.SetActive(true);
		okpanel.SetActive(true);
		failpanel.SetActive(true);
		purchasepanel.SetActive(true);
		waitpanel.SetActive(true);
		feedbackpanel.SetActive(true);
		menupanel.SetActive(true);
		whattosaypanel.SetActive(true);
		linkspanel.SetActive(true);
		notalonepanel.SetActive(true);
		emergencypanel.SetActive(true);
		leavingpanel.SetActive(true);
		messagepanel.SetActive(true);
	}

	void hideAll()
	{
		settingspanel.SetActive(false);		
		ratepanel.SetActive(false);
		okpanel.SetActive(false);
		failpanel.SetActive(false);
		purchasepanel.SetActive(false);
		waitpanel.SetActive(false);
		feedbackpanel.SetActive(false);
		menupanel.SetActive(false);
		whattosaypanel.SetActive(false);
		linkspanel.SetActive(false);
		notalonepanel.SetActive(false);
		emergencypanel.SetActive(false);
		leavingpanel.SetActive(false);
		messagepanel.SetActive(false);
	}
	
	void offerPurchase()
	{
		hideAll();
		purchasepanel.SetActive(true);
	}

	void showSettings()
	{
		hideAll();
		settingspanel.SetActive(true);
	}

	void showFeedback()
	{
		hideAll();
		feedbackpanel.SetActive(true);
	}
	void showMenu()
	{
		hideAll();
		menupanel.SetActive(true);
	}

	/// <summary>
	/// The placeholder text shows until getLinks replaces it with the downloaded body.
	/// </summary>
	void showLinks()
	{
		hideAll();
		linkstext.text="Loading... please wait";
		StartCoroutine(getLinks());		
		linkspanel.SetActive(true);
	}
	void showWhattosay()
	{
		hideAll();
		whattosaytext.text="Loading... please wait";
		StartCoroutine(getWhatToSay());
		whattosaypanel.SetActive(true);
	}
	void showNotalone()
	{
		hideAll();
		notalonepanel.SetActive(true);
	}
	void showEmergencies()
	{
		hideAll();
		emergencypanel.SetActive(true);
	}
	
	/// <summary>
	/// Taps are cleared before the confirmation panel shows, so the rating panel starts fresh.
	/// </summary>
	void showOK()
	{
		resetTaps();
		hideAll();
		okpanel.SetActive(true);
	}
	
	public void showFail()
	{
		hideAll();
		failpanel.SetActive(true);
	}
	
	/// <summary>
	/// Saves the current settings fields each time, whether the user came from settings, "continue"
	/// or a feedback answer.
	/// </summary>
	void showRatepanel()
	{
		PlayerPrefs.SetString("thename",namefield.text);
		PlayerPrefs.SetString("thecountry",countryfield.text);
		PlayerPrefs.SetInt("thediagnosis",diagnosisdropdown.value);
		hideAll();

		ratepanel.SetActive(true);
	}
	
	
	/// <summary>
	/// Shows the wait panel while the form posts. On error the fail panel shows and the taps and
	/// free text are kept for another try. On success the taps and free text are cleared.
	/// </summary>
	IEnumerator PostData()
	{

		hideAll();
		waitpanel.SetActive(true);
		
		print("Now in postData");

		WWWForm form = new WWWForm();
		form.AddField( "thename", namefield.text);
		form.AddField( "thecountry", countryfield.text);
		form.AddField( "freetext", freefield.text );
		form.AddField( "b1", b1.ToString() );
		form.AddField( "b2", b2.ToString() );
		form.AddField( "b3", b3.ToString() );
		form.AddField( "b4", b4.ToString() );
		form.AddField( "b5", b5.ToString() );
		int ownsapp=PlayerPrefs.GetInt("ownsapp");

		form.AddField( "ownsapp",ownsapp);
		
		form.AddField( "thediagnosis",diagnosisdropdown.value);
		
		// Create a download object
		WWW www = new WWW(postDataURL, form );
		
		print("Sending to :"+postDataURL+"&rand="+UnityEngine.Random.Range(0,99999));
		// Wait until the download is done
		yield return www;
		
		print("Sending done!");
		if (www.error != null) {
			print("There was an error saving data: " + www.error);
			showFail();
		} else {
			showOK();
			resetTaps();
			freefield.text=String.Empty;
		}

	}
	
	/// <summary>
	/// The purchase result arrives in MyIAPManager.ProcessPurchase on the same GameObject, which
	/// sets "ownsapp" to 1 and calls submit(1).
	/// </summary>
	void unlockPurchase()
	{
		GetComponent<MyIAPManager>().BuyProductID("100_gold_coins");
	}
	public void SetText(string s)
	{
		debugtext.text=s;
	}
	
	public void AddText(string s)
	{
		debugtext.text+="\n"+s;
	}

	/// <summary>
	/// Reads and increments the stored count, so a fresh install counts 1. A question is fetched on
	/// the 3rd, 6th, 9th start and so on.
	/// </summary>
	void checkNrStarts()
	{
		nrstarts=PlayerPrefs.GetInt("nrstarts");
		print("Nr of starts: "+nrstarts);
		nrstarts++;
		PlayerPrefs.SetInt("nrstarts",nrstarts);
		
		if (nrstarts%3==0) {
			StartCoroutine(getQuestion());
		}
		
	}
	
	/// <summary>
	/// Asks for the question after the last answered one. The body is split on ';' into the
	/// question text and five answer labels.
	/// </summary>
	IEnumerator getQuestion()
	{
		int nr=PlayerPrefs.GetInt("nrAnsweredQuestions")+1;
		print("Getting question: "+nr);
		WWW www = new WWW("http://ratings-portal.example/getquestion.php?id="+nr);
		yield return www;
		print("Got question "+nr);
		print(www.text);
		string[] rows=www.text.Split(new char[]{';'});
		
		// An empty first field means no question is available, and the feedback panel is not
		// shown.
		if (rows[0]==String.Empty) yield break;
		
		questiontext.text=rows[0];
		feedback1.text=rows[1];
		feedback2.text=rows[2];
		feedback3.text=rows[3];
		feedback4.text=rows[4];
		feedback5.text=rows[5];
		
		// An answer label of "TEXT" switches to free-text mode with a single SUBMIT button.
		// Otherwise the free-text field is hidden.
		if (feedback1.text=="TEXT") {
			feedback1.text="SUBMIT";
		} else {
			freefeedback.gameObject.SetActive(false);
		}
		
		// Empty answer fields hide buttons 2 to 5, so a question may offer fewer choices.
		if (rows[2]==String.Empty) {
			feedbackbutton2.gameObject.SetActive(false);
		}
		if (rows[3]==String.Empty) {
			feedbackbutton3.gameObject.SetActive(false);
		}
		if (rows[4]==String.Empty) {
			feedbackbutton4.gameObject.SetActive(false);
		}
		if (rows[5]==String.Empty) {
			feedbackbutton5.gameObject.SetActive(false);
		}
		
		showFeedback();
	}
	
	
	
	/// <summary>
	/// Uses the same question id as getQuestion. The answered count advances only on success, so a
	/// failed post leads to the same question on a later fetch.
	/// </summary>
	IEnumerator PostFeedback(string s)
	{
		int questionid=PlayerPrefs.GetInt("nrAnsweredQuestions")+1;
		String feedbackURL = "http://ratings-portal.example/postfeedback.php?ticket="+UnityEngine.Random.Range(0,99999);
		
			// In button mode the chosen label is copied into freefeedback, so the form always
			// sends its answer in that one field.
			if (feedback1.text!="SUBMIT") {
				if (s=="feedback1") freefeedback.text=feedback1.text;
				if (s=="feedback2") freefeedback.text=feedback2.text;
				if (s=="feedback3") freefeedback.text=feedback3.text;
				if (s=="feedback4") freefeedback.text=feedback4.text;
				if (s=="feedback5") freefeedback.text=feedback5.text;
			}
		
		WWWForm form = new WWWForm();
		form.AddField( "questionid", questionid );

		form.AddField( "freefeedback", freefeedback.text );
		
		// Create a download object
		WWW www = new WWW(feedbackURL, form );
		
		print("Sending feedback to :"+feedbackURL);
		// Wait until the download is done
		yield return www;
		
		print("Feedback sending done!");
		if (www.error != null) {
			print("...but there was an error saving data: " + www.error);
		} else {
			PlayerPrefs.SetInt("nrAnsweredQuestions",questionid);
		}
	}

	IEnumerator getLinks()
	{
		// Create a download object
		WWW www = new WWW("http://ratings-portal.example/links.php?ticket="+UnityEngine.Random.Range(1,9999));
		
		// Wait until the download is done
		yield return www;
		
		linkstext.text=www.text;
	}

	IEnumerator getWhatToSay()
	{
		// Create a download object
		WWW www = new WWW("http://ratings-portal.example/whattosay.php?ticket="+UnityEngine.Random.Range(1,9999));
		
		// Wait until the download is done
		yield return www;
		
		whattosaytext.text=www.text;

	}
	
	/// <summary>
	/// Builds a mailto URL with no recipient and puts the escaped links text in the body.
	/// </summary>
	void SendEmail()
	{
		print("Sending email...");
		
		string subject = "Some Ehlers-Danlos Syndrome (EDS) information";
		string body = linkstext.text;
	
		string urlBody = string.Format("mailto:?subject={0}&body={1}", subject, Uri.EscapeDataString(body));
		Application.OpenURL(urlBody);
	}
	
	void SendSMS()
	{
		print("Sending SMS...");
		// The empty number leaves the recipient for the SMS app to fill in.
		string phoneNumber = string.Empty;
		string body = linkstext.text;
	
		string url = string.Format("sms:{0}?body={1}", phoneNumber, Uri.EscapeDataString(body));
		Application.OpenURL(url);
	}
	
	/// <summary>
	/// Shows the leaving overlay on top of the current panel. The URL opens only when the "leaving"
	/// key arrives.
	/// </summary>
	void LeaveApp(string url)
	{
		leavingpanel.SetActive(true);
		leavingURL=url;
	}
	
	void ShowMessage(string m)
	{
		messagetext.text=m;
		messagepanel.SetActive(true);
	}
	
	/// <summary>
	/// The thank-you message shows before the post starts and stays the same whether or not it
	/// succeeds.
	/// </summary>
	void SubmitSaying()
	{
		ShowMessage("Thank you for your suggestion!\nYour suggestion is now under review. Not all suggestions can be added to the list, but hopefully you are lucky :)");
		StartCoroutine(PostSayingSuggestion());
	}
	
	IEnumerator PostSayingSuggestion()
	{ 
		String suggestionURL = "http://ratings-portal.example/postsuggestion.php?ticket="+UnityEngine.Random.Range(0,99999);
		
		WWWForm form = new WWWForm();

		form.AddField( "message", suggestioninput.text );
		
		// Create a download object
		WWW www = new WWW(suggestionURL, form );
		
		print("Sending suggestion to :"+suggestionURL);
		// Wait until the download is done
		yield return www;
		
		print("Feedback sending done!");
		if (www.error != null) {
			print("...but there was an error: " + www.error);
		} 
	}	
}
