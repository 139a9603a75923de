using BRITENEX;
using BRITENEX.App.ImageManagement;
using BRITENEX.App.MovieDataSource;
using BRITENEX.App.Networking;
using BRITENEX.App.UI;
using BRITENEX.DataModel;
using BRITENEX.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace Assets.BRITENEX {
	/// <summary>
	/// Holds no members; nothing in this class runs at startup.
	/// </summary>
	public class Startup {
	}
}
