using UnityEngine;

public class FadeScript : MonoBehaviour {

	
	private float fadePerSecond=1.0f;
	private float alpha=1.0f;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
		// SetAlpha(1) fades out in one second; values above 1 stay opaque longer.
		alpha-=fadePerSecond*Time.deltaTime;
		
		if (alpha<0) alpha=0;
		
		Color col=GetComponent<MeshRenderer>().material.color;
		
		GetComponent<MeshRenderer>().material.color=new Color(col.r,col.g,col.b,Mathf.Min(alpha,1.0f));
	}
	
	public void SetAlpha(float a)
	{
		alpha=a;
	}
}
