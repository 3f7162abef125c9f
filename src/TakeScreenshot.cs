/*
 * Declares screenshot fields only; this class has no behaviour.
 */
using UnityEngine;

public class TakeScreenshot : MonoBehaviour
{
    private bool takingScreenshot;
    private int startNumber = 1;
	public bool portrait = false;
}
