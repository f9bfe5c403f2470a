/*
 * Reports a missing option titled OptionNotFound, with a message made of the option-needed text, a
 * space, and the required option name.
 */
namespace SolleTix.Engine.Exceptions {
    public class NoLicenseException : PulseBuildingException {
        private static string MakeMessage(string licenseNeed){
            return StringResource.AppNeedOption + StringResource.Space + licenseNeed;
        }

        public NoLicenseException(string licenseNeed) : base(StringResource.OptionNotFound, NoLicenseException.MakeMessage(licenseNeed)){
        }
    }
}
