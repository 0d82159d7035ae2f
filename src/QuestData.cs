/*
 * Holds one quest's id, key, timestamp and progress, read from a dictionary or left at defaults by
 * the empty constructor.
 */
using System.Collections.Generic;

[System.Serializable]
public class QuestData
{
	public int id;
    public string key;
	public long timestamp;
	public int progress;
		
	public QuestData() {}

	public QuestData( Dictionary<string, object> data )
	{
		id = Util.GetInt( data, "id" );
        key = Util.GetString( data, "key" );
		timestamp = Util.GetLong( data, "timestamp" );
		progress = Util.GetInt( data, "progress" );
	}
}
