using UnityEngine;

/// <summary>
/// A item separated that indicates which alias the user wants to use
/// </summary>
public class TradingTypeEntry :
	MonoBehaviour
{
	/// <summary>
	/// This is what this entry displays
	/// </summary>
	public string myEntryString;

	/// <summary>
	/// It has a label that is in display language
	/// </summary>
	public UILabel targetLabel;

	/// <summary>
	/// And a target object string to monitor selection
	/// </summary>
	public GameObject targetForInput;

	/// <summary>
	/// And a green selection sprite to show an indicator on whether this is the player's preferred version
	/// </summary>
	public GameObject selectSprite;

	/// <summary>
	/// Initializes the entry, setting the display language on the element (inStr) and which
	/// element this entry is assigned to modify
	/// </summary>
	public void init(string inStr, GameObject inObj){
		// The same string is used as the label text and as the key that is sent to the target.
		myEntryString = inStr;
		targetForInput = inObj;
		targetLabel.text = inStr;
	}
	
	
	/// <summary>
	/// C#-called button function for when an entry is pressed
	/// uses send message in order to notify the target object of this event
	/// </summary>
	public void button_Press(){
		// SendMessage needs a setSectorClass(string) receiver on the target, or Unity logs an
		// error.
		targetForInput.SendMessage("setSectorClass", myEntryString);
	}

	/// <summary>
	/// C#-called function to indicate that the selected entry is present in this entry
	/// </summary>
	public void selectedEntryUpdated(string inStr)
    {
		// An ordinal-sensitive comparison; only an exact match lights the selection sprite.
		selectSprite.SetActive (string.Compare(inStr, myEntryString) == 0);
	}
}
