// Stand-in for the UnityScript.Lang runtime: the extension helpers UnityScript code calls on builtin arrays.
namespace UnityScript.Lang {
	public static class Extensions {
		public static int get_length(System.Array array) {
			return array.Length;
		}
	}
}
