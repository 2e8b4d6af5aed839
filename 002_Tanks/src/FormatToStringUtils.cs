/*
 * Turns transforms, box colliders and vectors into "key:value" lines ended by CRLF, and parses
 * such lines back. Vectors are written in invariant culture with up to three decimals inside
 * square brackets. Text written by Vector3ToString therefore reads back through
 * GetVector3FromProperty, which strips the key with GetValueFrom and then the brackets. The
 * constants are the keys and markers that lines are built from or matched against.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

public class FormatToStringUtils
{
	public const string TAG = "tag";
	public const string LAYER = "layer";
	public const string PREFAB_NAME = "name";
	public const string POSITION = "position";
	public const string PATH_POINT_POSITION = "path_point_position";
	public const string POINT_POSITION = "point_position";
	public const string ROTATION = "rotation";
	public const string SCALE = "scale";
	public const string RN = "\r\n";
	public const string COLON = ":";
	public const string BOX_COLLIDER_CENTER = "boxColliderCenter";
	public const string BOX_COLLIDER_SIZE = "boxColliderSize";
	public const string BOX_COLLIDER_IS_TRIGGER = "boxColliderIsTrigger";
	public const string SCRIPT_DATA = "[script]";
	public const string POST_CONSTRUCTION = "postConstruction";
	public const string CHECKPOINT_TEAM_NUMBER = "cpTeamNumber";
	public const string CHECKPOINT_SIDE = "cpSide";
	public const string CHECKPOINT_TYPE = "cpType";
	public const string SCENARIO_ELEMENT_ID = "scenarioElementId";
	public const string COMMENT = "//";
	public const string START_SECTION = "#[";
	public const string JOIN_FOR_STRING_ARRAY = ",";
	public const string MAP_INFO = "mapInfo";
	
	public static string Vector3ToString(Vector3 v3)
	{
		// Invariant culture keeps the decimal point the same on every device locale; for example
		// (1.23456, 0, -2) becomes "[1.235,0,-2]".
		return string.Format(CultureInfo.InvariantCulture, "[{0:0.###},{1:0.###},{2:0.###}]", v3.x, v3.y, v3.z);
	}
	
	public static Vector3 Vector3FromString(string data)
	{
		// Drops the first and last character, which are expected to be the brackets; an input
		// shorter than two characters throws. Empty entries are removed, so "[1,,2]" gives two
		// parts, logs an error and returns zero.
		data = data.Substring(1, data.Length - 2);
		var parts = data.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		if (parts.Length != 3)
		{
			Debug.LogError("Can not parse vector3 string, wrong parametrs count");
			return Vector3.zero;
		}

		return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
	}
	
	public static string TransformToString(Transform tr)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(POSITION).Append(COLON).Append(Vector3ToString(tr.position))
			.Append(RN);
		// Rotation is saved as Euler angles and scale as lossyScale, the world-space scale, not
		// localScale.
		sb.Append(ROTATION).Append(COLON).Append(Vector3ToString(tr.rotation.eulerAngles))
				.Append(RN);
		sb.Append(SCALE).Append(COLON).Append(Vector3ToString(tr.lossyScale))
				.Append(RN);
		return sb.ToString();
	}
	
	public static string BoxColliderToString(BoxCollider bx)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(BOX_COLLIDER_CENTER).Append(COLON).Append(Vector3ToString(bx.center))
			.Append(RN);
		sb.Append(BOX_COLLIDER_SIZE).Append(COLON).Append(Vector3ToString(bx.size))
				.Append(RN);
		
		sb.Append(BOX_COLLIDER_IS_TRIGGER).Append(COLON).Append(bx.isTrigger.ToString())
				.Append(RN);
		return sb.ToString();
	}
	
	public static string GetValueFrom(string property)
	{
		// Returns everything after the first colon, trimmed. With no colon, IndexOf gives -1, so
		// the whole string comes back trimmed.
		return property.Substring(property.IndexOf(COLON, StringComparison.Ordinal) + 1).Trim();
	}
	
	public static string GetPathBySector(string line)
	{
		return "Prefabs/" + line + System.IO.Path.AltDirectorySeparatorChar;
	}
	
	public static Vector3 GetVector3FromProperty(string prop)
	{
		return Vector3FromString(GetValueFrom(prop));
	}
	
	public static string GetSection(string line)
	{
		// Strips the "#[" prefix and one trailing character; for example "#[props]" gives "props".
		return line.Substring(START_SECTION.Length, line.Length - START_SECTION.Length - 1);
	}
	
	public static string GetScriptName(string prop)
	{
		// Takes the text between the "[script]" prefix and the first colon; for example
		// "[script]Door:x" gives "Door".
		return prop.Substring(SCRIPT_DATA.Length, prop.IndexOf(COLON, StringComparison.Ordinal) - SCRIPT_DATA.Length);
	}

}
