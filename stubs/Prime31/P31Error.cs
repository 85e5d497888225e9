// Stand-in for Prime31's P31Error: the error the Facebook plug-in's failure events carry. The game
// only prints it.
namespace Prime31 {
	public class P31Error {
		public string message;

		public P31Error(string message) {
			this.message = message;
		}

		public override string ToString() {
			return message;
		}
	}
}
