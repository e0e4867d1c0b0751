/*
 * One modifier, a type with an integer value, read by calcCurAttrib.
 */
using System;

[Serializable]
public class UnitAttribModifierInfo
{
	public UnitAttribModifierEnum modifierType;
	public int modifierValue;
}
