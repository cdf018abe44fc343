/*
 * Makes sure the expansion files are present before a scene load goes on, using
 * GooglePlayDownloader to find, fetch and wait for them. DownloadAndInstallOBB runs InstallOBB,
 * which waits for the check-and-download coroutine and then calls the given callback in every
 * case. Success is signaled only by setting LoadingImageController.KEY_NEXTSCENE_EXISTS to 1 in
 * PlayerPrefs. Each failure handled here shows an error dialog and leaves that key unchanged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ExpansionFileが公開に必須であることから、パッチがない場合でもExpansionFileをダウンロードする
/// </summary>
public class OBBLoader : MonoBehaviour {

	/// <summary>
	/// コールバックメソッドの定義
	/// </summary>
	public delegate void CallBack();

	public CallBack callback;

	/// <summary>
	/// Set by CheckAndDownLoadOBBCoroutine and reused by CheckDownloadCoroutine while polling.
	/// </summary>
	private string expansionFilePath;

	/// <summary>
	/// OBBをダウンロードし、インストールする
	/// </summary>
	/// <param name="cb"> ダウンロード後、コールバックされる</param>
	public void DownloadAndInstallOBB(CallBack cb,string licenseKey ,float timeout, string errMsg){
		StartCoroutine(InstallOBB(cb, licenseKey, timeout, errMsg));
	}

	private IEnumerator InstallOBB(CallBack cb, string licenseKey, float timeout, string errMsg) {
		yield return StartCoroutine (CheckAndDownLoadOBBCoroutine (licenseKey, timeout, errMsg));

		// Called after success or failure alike; the caller reads the PlayerPrefs key to tell
		// which.
		if (cb != null) {
			cb ();
		}
		yield return 0;
	}

	private IEnumerator CheckAndDownLoadOBBCoroutine(string licenseKey, float timeout, string errMsg){

		//ExpansionFilePathを探す。見つからない場合はエラーメッセージを表示する
		expansionFilePath = GooglePlayDownloader.GetExpansionFilePath();

		if (expansionFilePath == null) {

			DialogManager.Instance.SetLabel ("OK", "Cancel", "Close");
			DialogManager.Instance.ShowSubmitDialog (errMsg,(bool result)=> {
				Debug.Log("submited!");
			});
			yield break;
		}

		//バージョンに合うメインファイル、パッチファイルが見つからない場合はFetchOBBを呼んでダウンロード
		//見つかった場合は、そのままEXISTSをONにする
		string mainPath = GooglePlayDownloader.GetMainOBBPath(expansionFilePath);
		string patchPath = GooglePlayDownloader.GetPatchOBBPath(expansionFilePath);
		// A download starts when either the main file or the patch file is missing.
		if ((mainPath == null) || (patchPath == null)) {
			GooglePlayDownloader.FetchOBB();
			yield return StartCoroutine (CheckDownloadCoroutine(timeout, errMsg));
		} else {
			PlayerPrefs.SetInt (LoadingImageController.KEY_NEXTSCENE_EXISTS, 1);
		}
	}

	/// <summary>
	/// ダウンロードが完了するまで待機
	/// </summary>
	private IEnumerator CheckDownloadCoroutine(float timeout ,string errMsg) {

		string mainPath = null;
		float startTime = Time.realtimeSinceStartup;
		float time = 0f;

		// Polls every half second until the main file appears or timeout seconds of real time
		// pass; since time starts at 0, the loop body runs at least once even with timeout 0.
		while (time <= timeout && mainPath == null ) {
			time = Time.realtimeSinceStartup - startTime;
			mainPath = GooglePlayDownloader.GetMainOBBPath (expansionFilePath);
			yield return new WaitForSeconds (0.5f);
		}

		//保存先のOBBファイルを読み込む
		WWW www = WWW.LoadFromCacheOrDownload ("file://" + mainPath, 0);
		yield return www;

		//ダウンロードに失敗した場合は、エラーメッセージをだして終了する
		if (www.error != null || mainPath == null) {
			
			DialogManager.Instance.SetLabel ("OK", "Cancel", "Close");
			DialogManager.Instance.ShowSubmitDialog (errMsg,(bool result)=> {
				Debug.Log("submited!");
			});
			
		} else {
			PlayerPrefs.SetInt (LoadingImageController.KEY_NEXTSCENE_EXISTS, 1);
		}
	}
}
