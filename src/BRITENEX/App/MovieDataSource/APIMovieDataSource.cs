/*
 * Base class for movie sources backed by an HTTP API. Subclasses supply the list endpoint, the URL
 * arguments, the request parameters and the JSON-to-movie conversion; this class builds and sends
 * the request. Results and errors come back only through the callbacks passed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SimpleJSON;
using BestHTTP;

using BRITENEX.App.HTTP;
using BRITENEX.DataModel;
using BRITENEX.Utils;

namespace BRITENEX.App.MovieDataSource {
	public abstract class APIMovieDataSource : APIClient, IMovieDataSource {
    protected abstract Dictionary<string, string> GetMovieListRequestParameters();
    protected abstract List<Movie> DeserializeMovieListJSON(JSONNode movieDataArray);

    protected abstract string MovieListEndpoint { get; }

    public IEnumerator FetchMoviesList(Action<List<Movie>> successCallback, Action<string> errorCallback) {
      yield return null;

      // The parameters are encoded as a query string, which goes to GetHeaders along with the
      // method and endpoint; the raw dictionary goes to SendRequest as well.
      Dictionary<string, string> parameters = GetMovieListRequestParameters();
      string body = HttpUtils.BuildHttpQuery(parameters);
      Dictionary<string, string> headers = GetHeaders("GET", MovieListEndpoint, body);
      // Arguments is appended as it is, so it must carry any separator it needs.
      string url = GetApiUrl() + MovieListEndpoint + Arguments;

      // The subclass converts the JSON response to movies before the caller's success callback
      // runs.
      Action<JSONNode> successRequestCallback = (jsonResponse) => {
        successCallback?.Invoke(DeserializeMovieListJSON(jsonResponse));
      };

      Singleton<HttpManager>.Instance.SendRequest<JSONNode>(HTTPMethods.Get,
                                                            url, // full URL
                                                            parameters, // for POST method
                                                            headers, // HTTP request header
                                                            successRequestCallback, // Callback for success
                                                            (string message) => errorCallback?.Invoke(message) // Callback for failure
                                                           );
    }

    /// <summary>
    /// By default, hands the movie back unchanged after one frame; subclasses can override this to
    /// fill in details.
    /// </summary>
    public virtual IEnumerator FetchMovieDetails(Movie movie, Action<Movie> successCallback, Action<string> errorCallback) {
      yield return null;
      successCallback?.Invoke(movie);
    }

    protected abstract string Arguments { get; }
  }
}
