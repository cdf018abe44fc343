/*
 * Sizes a background RectTransform so it covers the whole screen while keeping its aspect ratio,
 * by setting the parent CanvasScaler's reference resolution and match mode. It runs once in Start,
 * in edit mode as well as play mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent (typeof(RectTransform))]
public class UGUIBgFit : MonoBehaviour {

    float _imgRatio;

    [SerializeField] private CanvasScaler _scaler;
    [SerializeField] private RectTransform _rectTr;

	// Use this for initialization
	void Start () {
		if(_scaler == null){
            _scaler = GetComponentInParent<CanvasScaler>();
        }
        if(_rectTr == null){
            _rectTr = GetComponent<RectTransform> ();
        }
		Fit();
	}

	// Update is called once per frame
	void Update () {

    }


    void Fit()
    {
        if (_rectTr == null || _scaler == null)
        {
            return;
        }

		float width = Screen.width;
		float height = Screen.height;

        float screenRatio = width / height;
		// The aspect ratio comes from the current sizeDelta, which this method then overwrites.
		_imgRatio = (_rectTr.sizeDelta.x) / (_rectTr.sizeDelta.y);
		// Example: on a 1920x1080 screen (ratio 1.78) a 4:3 image (1.33) takes this branch, with
		// reference 1920x1920, size 1920x1440 and matching on width, so the height overflows; an
		// image wider than the screen fits the height instead.
		if( _imgRatio <= screenRatio ){
			_scaler.referenceResolution = new Vector2 (width, width);
			_rectTr.sizeDelta = new Vector2 (width, width/_imgRatio);
			_scaler.matchWidthOrHeight = 0f;

		}else{
			_scaler.referenceResolution = new Vector2 (height, height);
			_rectTr.sizeDelta = new Vector2 (height * _imgRatio, height);
			_scaler.matchWidthOrHeight = 1f;
		}
	}
}
