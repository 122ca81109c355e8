using UnityEngine;

#pragma warning disable 0219

/// <summary>
///   キューシート情報のNodeを表すクラスです。
/// </summary>
/// <remarks>
///   ACBファイル、およびAWBファイルの読み込み状況の制御や、
///   CriAtomExAcbオブジェクトへの参照を持ちます。
/// </remarks>
[System.Serializable]
public class CriAtomCueSheet {
	/// <summary>
	///   Acbオブジェクト。
	/// </summary>
	public CriAtomExAcb acb = null;
	/// <summary>
	///   Acbの読み込み状態。
	/// </summary>
	public CriAtomExAcbLoader.Status loaderStatus = CriAtomExAcbLoader.Status.Stop;

	/// <summary>
	///   Acb読み込み中かをチェックします。
	/// </summary>
	/// <remarks>
	///   Acbの読み込み状態がCriAtomExAcbLoader.Status.Loading状態かをチェックします。
	/// </remarks>
	public bool IsLoading {
		get {
			// Only Loading counts here; any other status, including Stop and Error, reads false.
			return (this.loaderStatus == CriAtomExAcbLoader.Status.Loading);
		}
	}
	/// <summary>
	///   Acb読み込みエラーかをチェックします。
	/// </summary>
	/// <remarks>
	///   Acbの読み込み状態がCriAtomExAcbLoader.Status.Error状態かをチェックします。
	///   また、そうでない場合でも読み込み中でなくAcbがnullの場合は、
	///   設定が不正であり実質エラー状態であるので状態はエラーを返します。
	/// </remarks>
	public bool IsError {
		get {
			// A sheet that is not loading but has no acb counts as an error, so a fresh instance
			// (Stop, acb null) reports true before any load has started.
			return ((loaderStatus == CriAtomExAcbLoader.Status.Error) || ((!this.IsLoading) && (this.acb == null)));
		}
	}

	/// <summary>
	///   Node名。
	/// </summary>
	public string name = "";
	/// <summary>
	///   ACBファイル名。
	/// </summary>
	/// <remarks>
	///   StreamingAsset以下のパスを指定します。
	///   下記フォルダ配下にあるACBファイルの場合、"Sample.acb"を指定します。
	///   <pre>
	///   例)プロジェクトのディレクトリ構造がshinの場合(絶対パスは"shin/Assets/StreamingAssets")
	///   shin/Assets/Streaming/Assets/Sample.acb
	///   </pre>
	/// </remarks>
	public string acbFile = "";
	/// <summary>
	///   AWBファイル名。
	/// </summary>
	/// <remarks>
	///   事前に結合したAWBを使用する場合に設定します。
	///   StreamingAsset以下のパスを指定します。
	///   下記フォルダ配下にあるACBファイルの場合、"Sample.awb"を指定します。
	///   <pre>
	///    例)プロジェクトのディレクトリ構造がshinの場合(絶対パスは"shin/Assets/StreamingAssets")
	///   shin/Assets/Streaming/Assets/Sample.awb
	///   </pre>
	/// </remarks>
	public string awbFile = "";
}

#pragma warning restore 0219
