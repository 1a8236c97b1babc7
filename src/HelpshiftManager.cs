using UnityEngine;
using System.Collections.Generic;
using Helpshift;

public class HelpshiftManager : MonoBehaviour {
	
	//This class uses the Helpshift plugin from Helpshift found at: https://bitbucket.org/helpshift/helpshift-unity-sdk/wiki/Home

	//References:
	//      http://wiki.helpshift.com/display/HESK/Customizing+Help+with+Metadata - METADATA
	//      http://wiki.helpshift.com/display/HESK/Hierarchical+FAQ+Categories - CATEGORIES

	//Singleton
	public static HelpshiftManager singleton;
	private HelpshiftSdk help;


	public enum FaqEntries 
	{
		SigningUp
	}
	/// <summary>
	/// Keys are the FAQ entries; values are the publish IDs passed to showFAQSection. An entry
	/// missing here makes ShowFAQSection throw KeyNotFoundException.
	/// </summary>
	static Dictionary<FaqEntries, string> faqPublishIdLookup = new Dictionary<FaqEntries, string>
	{
		{FaqEntries.SigningUp, "3"}
	};

	void Start () 
	{
		// A newer instance replaces the old one: the previous singleton's whole GameObject is
		// destroyed immediately, then this one takes its place.
		if (singleton != null)
		{
			DestroyImmediate(singleton.gameObject);
		}
		singleton = this;
		DontDestroyOnLoad(gameObject);

		//Initial init of Helpshift
		help = HelpshiftSdk.getInstance();
		// install must run before the metadata update and before any showFAQs or ShowFAQSection
		// call.
		help.install();

		//setting some meta data
		Dictionary<string, object> metaData = new Dictionary<string, object>();
		metaData.Add("user-level", "21");
		//to send a flag
		metaData.Add("hs-tags", new string[] {"Tag-1"});
		help.updateMetaData(metaData);
	}

	/*
	* Opens FAQ Flow
	*/
	public static void showFAQs()
	{
		// singleton is only set in Start, so calling this before any HelpshiftManager has started
		// throws NullReferenceException.
		singleton.help.showFAQs();
	}


	/*
	 * Opens FAQ Section
	 */
	public static void ShowFAQSection(FaqEntries inEntry)
	{
		singleton.help.showFAQSection (faqPublishIdLookup [inEntry]);
	}

}
