using System;

// Primary attributes a server grants a character on top of its kind; no field of it is read here.
[Serializable]
public class CharPrimaryAttrib
{
}
