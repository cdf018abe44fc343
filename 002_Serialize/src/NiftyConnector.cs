/*
 * Copies selected game values between local PlayerPrefs and a remote NCMB data store object. The
 * Inspector table Keys lists each key with a value type. SaveData reads each key's encrypted local
 * value under the Fungus save profile, decrypts it into that type with AvoEx.AesEncryptor and
 * uploads it. LoadData fetches an object by id and writes the values back re-encrypted. The key
 * "substory" is handled by SubStoryController instead. Outcomes are sent to a Fungus flowchart as
 * message strings, and the last error message and saved id are kept for GetErrorMessage and
 * GetObjectId.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using NCMB;

/// <summary>
/// NCMBと通信し、Write/Readを行う
/// http://mb.nifcloud.com/homeportal/
/// </summary>
public class NiftyConnector : MonoBehaviour {

	/// <summary>
	/// 保存アイテムの型
	/// </summary>
	public enum DataType{
		/// <summary>
		/// Selects which AvoEx.AesEncryptor decrypt method SaveData uses; LoadData instead goes by
		/// the runtime type the server returns.
		/// </summary>
		Integer,
		Float,
		String
	}

	[System.SerializableAttribute]
	/// <summary>
	/// 【構造体】
	/// Keyと値を管理
	/// windowsとAndroid以外では、 要素1つは同じキーになる
	/// </summary>
	public class NIftyKeyAndValue<TKey,TValue>{
		public TKey key;
		/// <summary>
		/// Holds the value half of the pair whatever TValue is; for NiftyKeyData it is the
		/// DataType.
		/// </summary>
		public TValue dataType;

		public NIftyKeyAndValue(TKey key, TValue value)
		{
			this.key = key;
			this.dataType = value;
		}

		public NIftyKeyAndValue(KeyValuePair<TKey,TValue> pair){
			key = pair.Key;
			dataType = pair.Value;
		}
	}

	/// <summary>
	/// 【構造体】
	/// ニフティクラウドと通信する際に、サーバーに送信するDictionaryを管理
	/// </summary>
	public class NiftyTableBase<TKey,TValue,Type> where Type : NIftyKeyAndValue<TKey,TValue>
	{
		//Inspectorで値を入力する際はList
		[SerializeField]
		private List<Type> list;

		//コードからアクセスする際はDictionary
		private Dictionary<TKey,TValue> table;

		/// <summary>
		/// Get Dictionary
		/// </summary>
		public Dictionary<TKey,TValue> GetTable(){
			// Built on the first call and then cached, so later list changes are not seen;
			// duplicate keys in the list make Dictionary.Add throw here.
			if (table == null) {
				table = ConvertListToDictionary (list);
			}

			return table;
		}

		/// <summary>
		/// Get List
		/// </summary>
		public List<Type> GetList(){
			// Returns the serialized list itself, which SaveData and LoadData iterate directly.
			return list;
		}

		//Product Listをハッシュテーブルに格納する
		private static Dictionary<TKey, TValue> ConvertListToDictionary(List<Type> list){		
			Dictionary<TKey, TValue> table = new Dictionary<TKey, TValue> ();

			foreach (Type item in list) {			
				table.Add (item.key, item.dataType);
			}
			return table;
		}
	}

	//オブジェクト構造体
	[System.SerializableAttribute]
	public class NiftyKeyData: NIftyKeyAndValue<string,DataType>{public NiftyKeyData(string key, DataType value):base(key,value){}}

	//対象データを管理するテーブルを作る
	[System.SerializableAttribute]
	public class NiftyItemTable : NiftyTableBase<string, DataType,NiftyKeyData>{}

	//クラス名
	public string ClassName;

	//対象データを入力するテーブル
	public NiftyItemTable Keys;

	/// <summary>
	/// Set only after a successful save; LoadData leaves it unchanged.
	/// </summary>
	private string m_ObjectId;
	/// <summary>
	/// The last object created by SaveData or LoadData.
	/// </summary>
	public NCMBObject ncmbObj;
	public SubStoryController substoryController;
	public Fungus.Flowchart flowchart;

	/// <summary>
	/// Cleared when each request starts and set by the callback on failure, so it is empty while a
	/// request is pending and after a success.
	/// </summary>
	private string m_ErrorMsg;				//NiftyCloud通信必要なエラー情報を保持する
	/// <summary>
	/// This key bypasses PlayerPrefs and goes through substoryController.
	/// </summary>
	private const string KEY_SUBSTORY = "substory";
	/// <summary>
	/// The PlayerPrefs key for the last saved object id, stored without the save profile prefix.
	/// </summary>
	private const string KEY_OBJECTID = "objectId";

	//Flowcahrt通知メッセージ
	private string MSG_SAVE_SUCCESS = "SAVE_SUCCESS";
	private string MSG_SAVE_ERROR = "SAVE_ERROR";
	private string MSG_SAVE_ERROR_NETWAOK_DISABLE = "SAVE_ERROR_NETWAOK_DISABLE";
	private string MSG_LOAD_SUCCESS = "LOAD_SUCCESS";
	private string MSG_LOAD_ERROR = "LOAD_ERROR";
	private string MSG_LOAD_ERROR_NETWAOK_DISABLE = "LOAD_ERROR_NETWAOK_DISABLE";

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	//データをセーブする
	public void SaveData(){
		var list = Keys.GetList ();

		if (list.Count == 0) {
			Debug.Log ("NiftyConnectorのKeysが設定されていません。");
			return;
		}

		//サブストーリーコントローラが未設定
		if (substoryController == null) {
			// Only a log: the substory key is then skipped while the other keys are still saved.
			Debug.Log ("NiftyConnectorにSubStoryControllerオブジェクトが設定されていません。");
		}

		//ネットワーク接続がない場合
		if (!Utility.Utility.hasNetworkConnection ()) {
			Utility.Utility.SendMessageToFlowchart (flowchart, MSG_SAVE_ERROR_NETWAOK_DISABLE);
			return;
		}

		//データストアにクラス名を指定してインスタンスを作成し、キーをセットする
		NCMBObject ncmbObj = this.ncmbObj = new NCMBObject (ClassName);

		foreach(NiftyKeyData data in list){
			if (data.key.Equals (KEY_SUBSTORY)) {
				if (substoryController != null) {
					ncmbObj [data.key] = substoryController.GetSubStoryListByString ();
				}
			} else {
				// The local key is the save profile, an underscore, then the key after flowchart
				// variable substitution; for example, profile P and key score give "P_score".
				string origKey = Fungus.SetSaveProfile.saveProfile + "_" + flowchart.SubstituteVariables (data.key);
				string origValue = PlayerPrefs.GetString (origKey);
				// Keys with no local value are left out of the upload instead of being sent empty.
				if (origValue == null || origValue.Length == 0) {
					Debug.Log ("Key["+data.key+"]の値が保存されていません。");
					continue;
				}

				if (data.dataType == DataType.Integer) {
					ncmbObj [data.key] = AvoEx.AesEncryptor.DecryptInt (origValue);

				} else if (data.dataType == DataType.Float) {
					ncmbObj [data.key] = AvoEx.AesEncryptor.DecryptFloat (origValue);

				} else if (data.dataType == DataType.String) {
					ncmbObj [data.key] = AvoEx.AesEncryptor.DecryptString (origValue);
				}	
			}
		}

		//データストアへの保存を実施
		m_ErrorMsg = String.Empty;
		// The callback may run later, so it keeps this call's object even if ncmbObj is replaced.
		ncmbObj.SaveAsync (e => {

			//エラーの場合はエラー情報を更新
			if (e != null) {
				m_ErrorMsg = e.ErrorMessage;
				Utility.Utility.SendMessageToFlowchart (flowchart, MSG_SAVE_ERROR);
			}
			//エラーでない場合はObjectId（キー）を取得する
			else {
				// Reads the object created in this call, which after a successful save carries its
				// ObjectId.
				m_ObjectId = ncmbObj.ObjectId;
				// Lets a later session find the id even after this component is gone.
				PlayerPrefs.SetString (KEY_OBJECTID, m_ObjectId);
				Utility.Utility.SendMessageToFlowchart (flowchart, MSG_SAVE_SUCCESS);
			}
		});
	}

	/// <summary>
	/// 最後に保存したオブジェクトのIDを取得
	/// </summary>
	/// <returns>The object identifier.</returns>
	public string GetObjectId(){
		return m_ObjectId;
	}

	/// <summary>
	/// 最後に保存したオブジェクトのエラーメッセージを返す
	/// </summary>
	/// <returns>The error message.</returns>
	public string GetErrorMessage(){
		return m_ErrorMsg;
	}

	/// <summary>
	/// データを取得する
	/// </summary>
	/// <param name="ObjectId">Object identifier.</param>
	public void LoadData(string ObjectId){
		var list = Keys.GetList ();

		if (list.Count == 0) {
			Debug.Log ("NiftyConnectorのKeysが設定されていません。");
			return;
		}

		//サブストーリーコントローラが未設定
		if (substoryController == null) {
			Debug.Log ("NiftyConnectorにSubStoryControllerオブジェクトが設定されていません。");
		}

		//ネットワーク接続がない場合
		if (!Utility.Utility.hasNetworkConnection ()) {
			Utility.Utility.SendMessageToFlowchart (flowchart, MSG_LOAD_ERROR_NETWAOK_DISABLE);
			return;
		}
			
		//データストアにクラス名を指定してインスタンスを作成
		NCMBObject ncmbObj = this.ncmbObj = new NCMBObject (ClassName);
		m_ErrorMsg = String.Empty;
		// Setting ObjectId before FetchAsync selects which stored object is read.
		ncmbObj.ObjectId = ObjectId;
		ncmbObj.FetchAsync(
			e => {
				if (e != null) {
					//取得失敗
					m_ErrorMsg = e.ErrorMessage;
					Utility.Utility.SendMessageToFlowchart (flowchart, MSG_LOAD_ERROR);
				} else {
					//取得成功
					foreach (NiftyKeyData data in list) {
						// A key left out of the save (no local value then) keeps its local value.
						if (!ncmbObj.ContainsKey (data.key)) {
							continue;
						}

						//サブストーリーはオブジェクトで管理
						if (data.key.Equals (KEY_SUBSTORY)) {
							if (substoryController != null) {
								// The substory value goes to ParseAndSetData as its ToString text,
								// the counterpart of the string SaveData uploaded.
								substoryController.ParseAndSetData(ncmbObj [data.key].ToString());
							}
						}
						else {
							// Built the same way as in SaveData, so loaded values land where
							// SaveData reads them.
							string origKey = Fungus.SetSaveProfile.saveProfile + "_" + flowchart.SubstituteVariables (data.key);

							//INT型の場合
							//ニフティのDBにInt型を指定して保存していたら、Long型で帰ってくることがあった
							if (ncmbObj [data.key].GetType () == typeof(Int64)) {
								try {
									int serverValue = int.Parse (ncmbObj [data.key].ToString ());
									PlayerPrefs.SetString (origKey, AvoEx.AesEncryptor.Encrypt (serverValue));									
								}
								catch(Exception e2) {
									Debug.Log ("サーバーから取得した値を数値に変換できませんでした。Key:" + data.key +" "+e2.Message);
								}

							}
							//数値の場合
							//ニフティのDBにFloat型を指定して保存していたら、Double型で帰ってくることがあった
							else if (ncmbObj [data.key].GetType () == typeof(Double)) {
								try {
									// A Double is narrowed to float through its string form, so
									// digits beyond float precision are lost.
									float serverValue = float.Parse (ncmbObj [data.key].ToString ());
									PlayerPrefs.SetString (origKey, AvoEx.AesEncryptor.Encrypt (serverValue));
								}
								catch(Exception e2) {
									Debug.Log ("サーバーから取得した値を数値に変換できませんでした。Key:" + data.key +" "+e2.Message);
								}
							}
							else {
								// Any other type, such as a string, is stored as its ToString
								// text.
								PlayerPrefs.SetString (origKey, AvoEx.AesEncryptor.Encrypt (ncmbObj [data.key].ToString ()));
							}	
						}
					}
					// Sent even when some keys were skipped or failed to convert.
					Utility.Utility.SendMessageToFlowchart (flowchart, MSG_LOAD_SUCCESS);
				}//IfSange
			});//AsyncSange
	}
}
