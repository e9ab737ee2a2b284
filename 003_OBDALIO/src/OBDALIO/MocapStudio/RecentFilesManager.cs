using System.Collections.Generic;
using UnityEngine;

namespace OBDALIO.MocapStudio
{
	/// <summary>
	/// Manages the list of recently accessed files.
	/// </summary>
	public class RecentFilesManager : MonoBehaviour
	{
		/// <summary>
		/// The list of recently accessed file paths.
		/// </summary>
		private List<string> _recentFiles = new List<string>();

		/// <summary>
		/// The maximum number of recent files to store.
		/// </summary>
		[SerializeField]
		private int _maxRecentFiles = 5;

		/// <summary>
		/// Set in Awake, so the static methods assume an instance in the scene has already woken;
		/// called earlier they dereference null.
		/// </summary>
		private static RecentFilesManager _instance;

		private void Awake()
		{
			_instance = this;

			LoadRecentFiles();
		}

		/// <summary>
		/// Adds a file to the recent files list.
		/// </summary>
		/// <param name="filePath"></param>
		public static void AddRecentFile(string filePath)
		{
			// Bounds the inspector value to 1..50 so the list always keeps at least the newest
			// entry.
			_instance._maxRecentFiles = Mathf.Clamp(_instance._maxRecentFiles, 1, 50);

			// Moving an existing path to the front keeps entries unique; re-adding the current
			// first entry leaves the order unchanged.
			if (_instance._recentFiles.Contains(filePath))
			{
				_instance._recentFiles.Remove(filePath);
			}
			_instance._recentFiles.Insert(0, filePath);

			// Drops the oldest entries from the end, e.g. with a limit of 5 a sixth add removes
			// the entry at index 5.
			while (_instance._recentFiles.Count > _instance._maxRecentFiles)
			{
				_instance._recentFiles.RemoveAt(_instance._recentFiles.Count - 1);
			}

			SaveRecentFiles();
		}

		/// <summary>
		/// Saves the list of recent files to PlayerPrefs.
		/// </summary>
		private static void SaveRecentFiles()
		{
			// Keys above the saved count are never removed, which is harmless because loading
			// reads only the first "RecentFilesCount" keys.
			for (int i = 0; i < _instance._recentFiles.Count; i++)
			{
				PlayerPrefs.SetString($"RecentFile{i}", _instance._recentFiles[i]);
			}
			PlayerPrefs.SetInt("RecentFilesCount", _instance._recentFiles.Count);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Loads the list of recent files from PlayerPrefs.
		/// </summary>
		private static void LoadRecentFiles()
		{
			_instance._recentFiles.Clear();
			int count = PlayerPrefs.GetInt("RecentFilesCount", 0);
			for (int i = 0; i < count; i++)
			{
				// Empty or missing keys are skipped, so the loaded list can be shorter than the
				// stored count.
				string filePath = PlayerPrefs.GetString($"RecentFile{i}", string.Empty);
				if (!string.IsNullOrEmpty(filePath))
				{
					_instance._recentFiles.Add(filePath);
				}
			}
		}

		/// <summary>
		/// Gets the list of recent files.
		/// </summary>
		/// <returns></returns>
		public static List<string> GetRecentFiles()
		{
			// Returns the live list, so callers that modify it change the manager's state without
			// anything being saved.
			return _instance._recentFiles;
		}

		/// <summary>
		/// Clears the list of recent files.
		/// </summary>
		public static void ClearRecentFiles()
		{
			_instance._recentFiles.Clear();
			SaveRecentFiles();
		}
	}
}
