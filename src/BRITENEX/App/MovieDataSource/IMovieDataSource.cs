using System;
using System.Collections;
using System.Collections.Generic;
using BRITENEX.DataModel;

namespace BRITENEX.App.MovieDataSource
{
    /// <summary>
    /// A catalogue of movies, fetched as a coroutine that ends in one of the two callbacks.
    /// </summary>
    public interface IMovieDataSource
    {
        IEnumerator FetchMoviesList(Action<List<Movie>> successCallback, Action<string> errorCallback);
        IEnumerator FetchMovieDetails(Movie movie, Action<Movie> successCallback, Action<string> errorCallback);
    }
}
