using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// GameObjectを拡張する
/// </summary>
public static class GameObjectExtension{

	/// <summary>
	/// GameObjectに指定されたコンポーネントを取得する
	/// まず、ＧameObjectとその親にコンポーネントがないか確認し、
	/// ないようであれば、ＧameObjectの子にあるか確認をする
	/// その後、見つからない場合はnullを返す
	/// </summary>
	/// <returns>The component in parent and children.</returns>
	/// <param name="gameObject">Game object.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static T GetComponentInParentAndChildren<T>(this GameObject gameObject) where T : Component {
		// GetComponentInParent also checks the object itself, so a match on it is returned here.
		if (gameObject.GetComponentInParent<T> () != null) {
			return gameObject.GetComponentInParent<T>();
		}

		if (gameObject.GetComponentInChildren<T> () != null) {
			return gameObject.GetComponentInChildren<T>();
		}

		// Reached only when both searches found nothing, so this also returns null.
		return gameObject.GetComponent<T>();
	}

	/// <summary>
	/// GameObjectに指定されたコンポーネントをすべて取得する
	/// これはGameObject自身と、GameObjectの親及びその子すべてのコンポーネントを検索して返すことに注意
	/// </summary>
	/// <returns>The components in parent and children.</returns>
	/// <param name="gameObject">Game object.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public static List<T> GetComponentsInParentAndChildren<T>(this GameObject gameObject) where T : Component {

		//GameObject自身が持つコンポーネント
		List<T> list = new List<T>(gameObject.GetComponents<T> ());

		//Gameobjectの子が持つコンポーネントを追加
		list.AddRange (new List<T> (gameObject.GetComponentsInChildren<T> ()));

		//GameObjectの親が持つコンポーネントを追加
		list.AddRange (new List<T> (gameObject.GetComponentsInParent<T> ()));

		//GameObject自身のコンポーネントは子と親の検索にも含まれるため、重複を除く
		return list.Distinct ().ToList ();
	}

}
