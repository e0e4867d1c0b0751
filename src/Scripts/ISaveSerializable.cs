/// <summary>
/// Implemented by types that write their own fields into a shared SaveSerializer line.
/// </summary>
public interface ISaveSerializable
{
	void AppendSaveString(SaveSerializer serializer);
}
