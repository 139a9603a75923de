/*
 * Declares an empty Startup class with no fields, methods or behaviour; none of the imported
 * namespaces are used.
 */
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
	public class Startup {
	}
}
