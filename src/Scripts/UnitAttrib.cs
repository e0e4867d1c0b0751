/*
 * A serializable block of six unit stats: four integers and two floats.
 */
using System;

[Serializable]
public class UnitAttrib
{
	public int hpMax;
	public int spMax;
	public int phyAtk;
	public int phyDef;
	public float atkSpeed;
	public float moveSpeed;
}
