/*
 * Holds one static flag, true by default, on in-app purchase use.
 */
using UnityEngine;

public class PELNELORGameSettings : MonoBehaviour
{
	public static bool gameUsesIAP = true;
}
