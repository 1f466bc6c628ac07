/// <summary>
/// Gender of a head or body; a nuetral body takes any head.
/// </summary>
public enum eGender
{
	nuetral = 0,
	male,
	female,
}
