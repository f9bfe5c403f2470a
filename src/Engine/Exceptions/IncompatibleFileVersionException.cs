/*
 * Reports a file whose version or format prevents opening it, titled CannotOpenFile.
 */
namespace SolleTix.Engine.Exceptions {
    public class IncompatibleFileVersoinException : PulseBuildingException {
        private static string MakeMessage(string fileName){
            // An empty name, as the parameterless constructor passes, drops the quoted-name prefix
            // and leaves only the format text.
            if(fileName.Length > 0){
                return StringResource.CannotOpenFile + ": " + "\"" + fileName + "\". " + StringResource.InvalidFileVersionFormat;
            }
            else{
                return StringResource.InvalidFileVersionFormat;
            }
        }

        public IncompatibleFileVersoinException() : base(StringResource.CannotOpenFile, IncompatibleFileVersoinException.MakeMessage("")) { }
        public IncompatibleFileVersoinException(string filename) : base(StringResource.CannotOpenFile, IncompatibleFileVersoinException.MakeMessage(filename)) { }
    }
}
