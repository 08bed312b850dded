/*
 * Scans SceneManager's scenes by index and returns on the first whose name or path contains the
 * given text; the Loaded checks also require isLoaded, the Mounted checks do not.
 */
namespace Calnelia {

	using UnityEngine;
	using UnityEngine.SceneManagement;

	public static class SceneUtility {
		public static bool IsSceneLoaded(string name) {
			for(int i = 0; i < SceneManager.sceneCount; i++) {
			    Scene s = SceneManager.GetSceneAt(i);
				if(s.name.Contains(name) && s.isLoaded) {
			        return true;
				}
			}
			return false;
		}

		/// <summary>
		/// scene is overwritten on every pass, so on false it holds the last scene checked, or
		/// stays untouched when there are no scenes.
		/// </summary>
		public static bool IsSceneLoaded(string name, ref Scene scene) {
			for(int i = 0; i < SceneManager.sceneCount; i++) {
		        scene = SceneManager.GetSceneAt(i);
				if(scene.name.Contains(name) && scene.isLoaded) {
			        return true;
				}
			}
			return false;
		}

		public static bool IsSceneMounted(string name) {
			for(int i = 0; i < SceneManager.sceneCount; i++) {
				Scene s = SceneManager.GetSceneAt(i);
				if(s.name.Contains(name)) {
					return true;
				}
			}
			return false;
		}
		public static bool IsSceneMounted(string name, ref Scene scene) {
			for(int i = 0; i < SceneManager.sceneCount; i++) {
				scene = SceneManager.GetSceneAt(i);
				if(scene.name.Contains(name)) {
					return true;
				}
			}
			return false;
		}
						
		/// <summary>
		/// Returns the first scene whose path contains path, or null when none does.
		/// </summary>
		public static Scene? getLoadedSceneFromPath(string path) {
			for(int i = 0; i < SceneManager.sceneCount; i++) {
				Scene s = SceneManager.GetSceneAt(i);
				if(s.path.Contains(path)) {
					return s;

				}
			}
			return null;
		}
	}
}
