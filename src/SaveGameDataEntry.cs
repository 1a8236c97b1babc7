/*
 * One typed save slot: myDataType picks which value and default SaveGameController uses, and
 * saveDataID is the PlayerPrefs key it is stored under.
 */
using UnityEngine;

[System.Serializable]
public class SaveGameDataEntry 
{
	public enum saveDataTypes   {Int, Float, String};
	
	[SerializeField]
	public saveDataTypes	myDataType;

	[SerializeField]
	public string			defaultStringValue = "StringValue";
	
	[SerializeField]
	public int				defaultIntValue;
	
	[SerializeField]
	public float    		defaultFloatValue;
	
	[SerializeField]
	public bool				isOpenInEditor;
	
	[SerializeField]
	public string			saveDataID = "NoID";
	
	[SerializeField]
	public int				intValue;
	
	[SerializeField]
	public float    		floatValue;

	[SerializeField]
	public string			stringValue = string.Empty;
}
