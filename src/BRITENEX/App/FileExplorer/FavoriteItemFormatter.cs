/*
 * Shows one favorite folder as a list row. The label is the folder name, cut to 14 characters plus
 * "..." when longer. The background image serves as both the hover highlight and the selected
 * marker, so it stays lit after the pointer leaves while IsOn is true.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BRITENEX.App.FileExplorer {
  public class FavoriteItemFormatter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    [SerializeField]
    private Image _background;
    [SerializeField]
    private Text _text;

    private const int MAX_CHARACTERS_TITLE_HEADER = 14;

    public Button Button;

    [SerializeField]
    private bool _isOn;
    public bool IsOn {
      set {
        _isOn = value;
        _background.enabled = _isOn;
      }
      get {
        return _isOn;
      }
    }

    public void PopulateData(DirectoryInfo directoryInfo) {
      var name = directoryInfo.Name;
      
      // A name of exactly 14 characters also gets the suffix, so "ProjectFolders" is shown as
      // "ProjectFolders...".
      if (name.Length >= MAX_CHARACTERS_TITLE_HEADER) {
        name = name.Substring(0, MAX_CHARACTERS_TITLE_HEADER) + "...";
      }
      
      _text.text = name;
    }

    public void OnPointerEnter(PointerEventData eventData) {
      _background.enabled = true;
    }
    public void OnPointerExit(PointerEventData eventData) {
      if (IsOn) return;
      _background.enabled = false;
    }
  }
}
