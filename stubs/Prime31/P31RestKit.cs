// Stand-in for Prime31's P31RestKit namespace. NetworkManager.cs has `using P31RestKit;` but calls
// nothing from it; the namespace only needs one type to exist.
namespace P31RestKit {
	internal static class Placeholder {
	}
}
