/*
 * Saves and loads objects with BinaryFormatter, resolving filePath relative to the application's
 * persistent data path.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class FileUtils {
	public static bool LoadFromFile<T>(ref T obj, string filePath) {
		var success = false;
		var path = Path.Combine(Application.persistentDataPath, filePath);

		// When no file exists, returns false and leaves obj untouched.
		if(File.Exists(path)) {
			BinaryFormatter bf = new BinaryFormatter();
			using FileStream fs = File.Open(path, FileMode.Open);
			
			// The cast throws if the stored object isn't a T.
			obj = (T) bf.Deserialize(fs);
			fs.Close();
			success = true;
		}
		return success;
	}

	public static bool SaveToFile<T>(T obj, string filePath) {
		var success = false;

		var path = Path.Combine(Application.persistentDataPath, filePath);
		// A non-serializable type returns false before any file is opened, so an existing save is
		// left intact.
		if(obj.GetType().IsSerializable) {
			BinaryFormatter bf = new BinaryFormatter();
			using FileStream fs = File.Open(path, FileMode.Create);

			bf.Serialize(fs, obj);
			fs.Flush();
			fs.Close();
			
			success = true;
		}
		return success;
	}
}
