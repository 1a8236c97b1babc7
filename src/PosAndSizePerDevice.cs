/*
 * Holds one local position, scale and rotation per device template and applies a chosen template
 * to this object's transform when one of its test methods is called. PosAndSizePerDeviceTester
 * finds tagged objects and calls these methods on each of them.
 */
using UnityEngine;

public class PosAndSizePerDevice : MonoBehaviour {
	
	//Templates
	public Vector3 iPhone4Position = new Vector3(0f,0f,0f);
	/// <summary>
	/// Size fields have no initializer, so an unset one is the zero vector, and applying it scales
	/// the object down to nothing.
	/// </summary>
	public Vector3 iPhone4Size;
	public Vector3 iPhone4Angle    = new Vector3(0f,0f,0f);
	public int     iPhone4uiLabelLineWidth;

	public Vector3 iPhone5Position = new Vector3(0f,0f,0f);
	public Vector3 iPhone5Size;
	public Vector3 iPhone5Angle    = new Vector3(0f,0f,0f);
	public int     iPhone5uiLabelLineWidth;

	public Vector3 iPadPosition    = new Vector3(0f,0f,0f);
	public Vector3 iPadSize;
	public Vector3 iPadAngle       = new Vector3(0f,0f,0f);
	public int     iPaduiLabelLineWidth;

	public Vector3 StandAlonePosition = new Vector3(0f,0f,0f);
	public Vector3 StandAloneSize;
	public Vector3 StandAloneAngle    = new Vector3(0f,0f,0f);
	public int     StandAloneLabelLineWidth;
	
	//this has to be false for any type of check to work.
	public bool lockedForChanges = false;


	// Use this for initialization
	void Start ()
	{
	}
	
	public void testiPhone ()
	{
		// Values are local, so they are relative to the parent. All three are replaced, so nothing
		// carries over from the last template.
		transform.localPosition = iPhone4Position;
		transform.localScale    = iPhone4Size;
		transform.localEulerAngles = iPhone4Angle;
	}

	public void testiPhone5 ()
	{
		transform.localPosition = iPhone5Position;
		transform.localScale    = iPhone5Size;
		transform.localEulerAngles = iPhone5Angle;
	}

	public void testiPad ()
	{
		transform.localPosition = iPadPosition;
		transform.localScale    = iPadSize;
		transform.localEulerAngles = iPadAngle;
	}

	public void testStandalone ()
	{
		transform.localPosition = StandAlonePosition;
		transform.localScale    = StandAloneSize;
		transform.localEulerAngles = StandAloneAngle;
	}
}
