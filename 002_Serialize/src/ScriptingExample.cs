using UnityEngine;
using BrainBit.TinyPNG;

public class ScriptingExample : MonoBehaviour
{
	public string ApiKey;

	private string _path;
	private TinyPngThread _thread;
	private Texture2D _texture;
	private MeshRenderer _renderer;

	public void Awake()
	{
		// Path inside the project's Assets folder.
		_path = Application.dataPath + "/unitytinypng/Example/Img/BrainBitStudios.png";

		if(gameObject.GetComponent<MeshRenderer>())
		{
			_renderer = gameObject.GetComponent<MeshRenderer>();
		}

		//Setup Thread
		GameObject temp = new GameObject("New Thread");
		// The worker sits on a child object, so it goes away together with this one.
		_thread = temp.AddComponent<TinyPngThread>();
		temp.transform.parent = transform;
	}

	public void Update()
	{
		if(_texture != null && _renderer != null)
		{
			// Reapplied every frame once a compressed texture exists.
			_renderer.material.SetTexture(0, _texture);
		}
	}

	public void OnGUI()
	{
		if(GUILayout.Button("Start"))
		{
			if(!string.IsNullOrEmpty(ApiKey))
			{
				_thread.ProcessData -= _processTexture; //subscribe once, however often Start is pressed
				_thread.ProcessData += _processTexture; //optionally subscribe to process event
				_thread.Finish -= _cleanUp;
				_thread.Finish += _cleanUp; //optionally subscribe to Finish event
				_thread.Name = "Example Thread"; //give it a name, unimportant
				_thread.Logging = true; //include some debug logging, again unimportant
				_thread.Compress(ApiKey, _path);
			}
		}
	}

	private void _processTexture(TinyPngThread thread)
	{
		if(thread.ResultBytes.Length > 0)
		{
			//Do whatever... ex: save, convert to texture, ect.
            _texture = new Texture2D(40,40);
            _texture.LoadImage(thread.ResultBytes);
		}
	}

	private void _cleanUp(TinyPngThread thread)
	{
		// Destroys the TinyPngThread component. Its child GameObject remains.
		Destroy(_thread);
		//clean up lingering stuff
	}
}
