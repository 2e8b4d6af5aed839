/*
 * Maps a JSON response with one-letter keys onto named fields through JsonFx's JsonName
 * attributes. The key in each attribute, not the field name, must match the incoming JSON.
 * ToString prints all five fields on one line.
 */
using Pathfinding.Serialization.JsonFx;

public class RequestResult
{
    [JsonName(Name = "e")]
    public int Id;
    [JsonName(Name = "d")]
    public string ErrorKey;
    [JsonName(Name = "r")]
    public bool Status;
    [JsonName(Name = "o")]
    public string Data;
    [JsonName(Name = "b")]
    public object ObjectAsParameter;

    public override string ToString()
    {
        return string.Format("Id:{0}, ErrorKey:{1}, Status:{2}, Data:{3}, ObjectAsParameter:{4}", Id, ErrorKey, Status, Data, ObjectAsParameter);
    }
}
