namespace SolleTix.Engine.Exceptions {
    public class VerificationException : TallalorPBException {
        public VerificationException(string message) : base("Verificaton", message) {
        }
    }
}
