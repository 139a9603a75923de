/*
 * Holds one image's source URL, expected pixel size and downloaded bytes, plus loading flags that
 * only this assembly can set.
 */
using UnityEngine;

using BRITENEX.App.Model;

namespace BRITENEX.App.Model {
  public class ImageResource {
    public string URL { get; set; }
    public int ExpectedWidth { get; set; }
    public int ExpectedHeight { get; set; }

    public byte[] RawData { get; set; }

    public bool IsDataLoading { get; internal set; }
    public bool IsDataLoaded { get; internal set; }
  }
}
