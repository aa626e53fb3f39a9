/*
 * Holds a level row's name text and its current, progress and shield images.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Smooth;


public class LevelItem : MonoBehaviour
{
	public Text levelname;
	public Image current;
	public Image progress;
	public Image shield;


}
