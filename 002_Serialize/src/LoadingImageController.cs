/*
 * Shows a randomly chosen loading image or animation while a scene loads asynchronously,
 * optionally first making sure the expansion file is present through the attached OBBLoader.
 * LoadScene starts LoadSeceneAsync, which turns on the visual, waits a frame, then either hands
 * off to OBBLoader or goes straight to MoveScene. The PlayerPrefs key KEY_NEXTSCENE_EXISTS is the
 * shared gate. MoveSceneThread loads the scene only when that key holds 1, and the key is set to 1
 * either here when OBBs are not used or by OBBLoader once the file is found.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// LoadingImageControllerはシーンを跨いで使用出来る必要があります
/// Hierachy上でnewGameObjectで作られるのはGameObjectにLoadingImageControllerコンポーネントも付けるようにしてください
/// </summary>
[RequireComponent(typeof(OBBLoader))]
public class LoadingImageController : MonoBehaviour {
	
	/// <summary>
	/// A missing value (read as -1) means the check has not passed yet; 1 allows scene loading.
	/// </summary>
	public static string KEY_NEXTSCENE_EXISTS = "NEXTSCENE_EXISTS";

	[Header("LoadingImage Settings")]
	public bool useImage;							//画像を使うか
	public bool useAnimation;						//アニメーションを使うか
	public Image[] loadingImageList;				//ローディング中に使用するロゴなどのイメージ
	public GameObject[] animationPrefabList;		//ローディング中に使用するAnimation

	[Header("OBB Downloader Settings")]
	//OBB Downloaderで使用するパラメータ
	public bool useOBBDownloader;
	public string licenseKey;
	/// <summary>
	/// Passed unchanged to OBBLoader as the number of seconds to wait for the download.
	/// </summary>
	public float timeoutSecond;
	public string errorMessage;

	private OBBLoader obbloader;
	/// <summary>
	/// Holds the last instance to run Awake, and stays null until one has; LicenseKey reads through
	/// it.
	/// </summary>
	private static LoadingImageController instance;				//戻るボタンを押した際に使用
	/// <summary>
	/// The clone of the animation prefab currently shown, kept so PlayLoadingAnimation can destroy
	/// it.
	/// </summary>
	private GameObject playingAnim;

	public static string LicenseKey{
		get{
			return instance.licenseKey;
		}
	}
	
	void Awake(){
		instance = this;
	}

	// Use this for initialization
	void Start () {
		obbloader = this.GetComponent<OBBLoader> ();

		if (useOBBDownloader) {
			if (timeoutSecond == 0) {
				Debug.Log ("LoadingImageControllerのタイムアウト時間が０に設定されています。");
			}

			if (errorMessage == null || errorMessage.Equals (string.Empty)) {
				Debug.Log ("LoadingImageControllerのエラーメッセージに何も設定されていません。");
			}

			if (licenseKey == null || licenseKey.Equals (string.Empty) || licenseKey.Length == 0) {
				Debug.Log ("LoadingImageControllerのパラメータにライセンスキーを設定してください。");
			} else {
				// Copied to PlayerPrefs only when a non-empty key is set.
				PlayerPrefs.SetString ("GooglePlayLicenseKey", licenseKey);
			}
		}
	}

	/// <summary>
	/// シーンを読み込みます。
	/// </summary>
	/// <param name="sceneName">移動先のシーン名</param>
	public void LoadScene(string sceneName){
		// Started by name, so the string must match the coroutine's method name exactly.
		StartCoroutine ("LoadSeceneAsync",sceneName);
	}

	/// <summary>
	/// ローディング中のイメージを表示後、指定されたシーンに移動します。
	/// </summary>
	/// <returns>The scene async.</returns>
	/// <param name="sceneName">Scene name.</param>
	private IEnumerator LoadSeceneAsync(string sceneName){

		//ローディング画像をアクティブにする
		int index = GetImageIndex();
		SetActiveLoadingImage (index, true);

		//ロゴ画像が表示されるまで待機
		yield return new WaitForEndOfFrame ();

		//OBBDownloader使用時でPlayerPrefに値がない場合
		if ((useOBBDownloader) && (PlayerPrefs.GetInt (KEY_NEXTSCENE_EXISTS, -1) == -1)) {
			// With OBBs in use but no license key, neither branch runs: the visual stays on and no
			// scene is loaded.
			if (licenseKey != null && !licenseKey.Equals (string.Empty) && licenseKey.Length > 0) {
				// Without a network, the error dialog is shown and the visual is hidden; the key
				// stays unset, so the next LoadScene tries again.
				if (!Utility.Utility.hasNetworkConnection ()) {
					DialogManager.Instance.SetLabel ("OK", "Cancel", "Close");
					DialogManager.Instance.ShowSubmitDialog (errorMessage,(bool result)=> {
							Debug.Log("submited!");
					});
					SetActiveLoadingImage (index, false);

				} else {

					//OBBダウンローダを呼ぶ
					obbloader.DownloadAndInstallOBB (() => {
						MoveScene (index, sceneName);
					}, licenseKey, timeoutSecond, errorMessage);
				}
			}
		} else {

			//OBBダウンロード機能の利用の有無によって、NEXTSCENE_EXISTSキーに値を保存させる
			//OBBDownloder機能をを使用しない場合でもNEXTSCENE_EXISTSに値がなければ1にしておく
			if (PlayerPrefs.GetInt (KEY_NEXTSCENE_EXISTS, -1) == -1) {
				// Once the key is 1, later calls skip the OBB branch entirely and load directly.
				PlayerPrefs.SetInt (KEY_NEXTSCENE_EXISTS, 1);
			}
			MoveScene (index, sceneName);
		}
	}

	private void MoveScene(int index ,string sceneName){
		// Runs as a new coroutine so it can also be started from OBBLoader's callback.
		StartCoroutine (MoveSceneThread (index, sceneName));
	}

	private IEnumerator MoveSceneThread(int index, string sceneName){ 
		
		//OBB存在時のみシーン移動を実施する(または、OBB使用しない場合)
		if (PlayerPrefs.GetInt (LoadingImageController.KEY_NEXTSCENE_EXISTS) == 1) {

			AsyncOperation async = SceneManager.LoadSceneAsync (sceneName);
			async.allowSceneActivation = false;				//シーン遷移を停止する(90%で停止する)
	
			// While activation is held, progress stops at 0.9, so the loop waits for a value just
			// below that.
			while (async.progress < 0.89f) {
				yield return new WaitForEndOfFrame ();
			}
			async.allowSceneActivation = true;
			// The visual stays up for one more second after the scene is allowed to activate.
			yield return new WaitForSeconds (1.0f);
		}
		//ローディング画像を非表示にする
		SetActiveLoadingImage (index, false);
	}

	/// <summary>
	/// ローディング画像のインデックスを取得
	/// </summary>
	/// <returns>The image index.</returns>
	private int GetImageIndex(){

		int imageSize = 0;
		if (useImage) {
			imageSize += loadingImageList.Length;
		}
		if (useAnimation) {
			imageSize += animationPrefabList.Length;
		}

		// Float Random.Range can return either bound. With 3 visuals, a draw of 2.4 rounds up to 3
		// and gives index 2, while 0.1 gives index 0, so the result lies in 0..count-1.
		float randomNumber = Random.Range(0.1f,imageSize );
		return Mathf.CeilToInt(randomNumber)-1;
	}

	/// <summary>
	/// ロゴ画像のオン・オフ
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="state">If set to <c>true</c> state.</param>
	private void SetActiveLoadingImage(int index, bool state){

		// Uses the same count as GetImageIndex: indexes number the images first, then the
		// animations.
		int imageSize = 0;
		if (useImage) {
			imageSize += loadingImageList.Length;
		}
		if (useAnimation) {
			imageSize += animationPrefabList.Length;
		}
	
		if (imageSize <= index) {
			Debug.Log ("LoadingImageController: 対象となるローディング画像が見つかりません。");
			return;
		}
			
		//画像、アニメーションの両方を使用する場合
		if ((useImage) && (useAnimation)) {
			//Imageのインデックスである場合
			if (index < loadingImageList.Length) {
				//Imageをオン・オフにする
				loadingImageList [index].gameObject.SetActive (state);
			} else {
				//Animationをオン・オフにする
				int animeIndex = index - loadingImageList.Length;
				// Example: with 2 images and 3 animations, index 3 maps to animation 1.
				PlayLoadingAnimation (animeIndex, state);
			}
		}

		//画像表示のみ使用する場合
		else if (useImage) {
			//Imageをオン・オフにする
			loadingImageList [index].gameObject.SetActive (state);
		} 

		//アニメーションのみ使用する場合
		else if (useAnimation) {
			//Animationをオン・オフにする
			PlayLoadingAnimation (index, state);
		}
	}

	/// <summary>
	/// アニメーションを再生/停止
	/// </summary>
	/// <param name="index">Index.</param>
	/// <param name="state">If set to <c>true</c> state.</param>
	private void PlayLoadingAnimation(int index, bool state) {
		if (state) {
			// Each call with true makes a new clone, and playingAnim keeps only the latest one.
			playingAnim = (GameObject)Instantiate (animationPrefabList [index], new Vector3 (0, 0, 0), Quaternion.identity);
			// Searches the clone itself, its children and its parents, with duplicates removed, so
			// every Animation found starts playing.
			List<Animation> animationComponents = playingAnim.GetComponentsInParentAndChildren<Animation> ();
			if (animationComponents.Count == 0) {
				Debug.Log ("LoadingImageController：プレファブにAnimationが設定されていません。");
				return;
			}
			foreach (var anim in animationComponents) {
				anim.Play ();
			}

		} else {
			if (playingAnim != null) {		
				Destroy (playingAnim);
				playingAnim = null;
			}
		}
	}
}
