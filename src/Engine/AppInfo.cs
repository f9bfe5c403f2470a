/*
 * Holds what the engine checks an instrument against: an option number kept XORed with _sc, a
 * minimum firmware version and a list of supported model names. IsSupported matches a model
 * against that list and IsFirmwareVersionSupported compares a version with the minimum part by
 * part. Static helpers sort model numbers into ESG and PSG families and give VISA resource strings
 * for a default generator and analyzer. Instances can only be made inside the engine's assembly.
 */
namespace SolleTix.Engine {
    using System;
    using System.Collections;
    
    
    public class AppInfo {
        
        private int _option;

        private String _frmVersion;

        /// <summary>
        /// Model names added by AddSupportedInstModel, matched case-insensitively by IsSupported.
        /// </summary>
        private System.Collections.ArrayList _supportedInstrument = new System.Collections.ArrayList();

        private int _sc = 2748;

        internal AppInfo() {
        }

        /// <summary>
        /// The setter stores the given value XORed with _sc, and the getter returns it as stored,
        /// so a value read back differs from the one set.
        /// </summary>
        internal int AppID {
            get {
                return this._option;
            }
            set {
                this._option = value;
                this._option = (this._option ^ this._sc);
            }
        }
        
        internal string MinimumFirmwareVersion {
            get {
                return this._frmVersion;
            }
            set {
                this._frmVersion = value;
            }
        }

        public void AddSupportedInstModel(string model) {
            this._supportedInstrument.Add(model);
        }
        
        public void DeleteSupportedInstModel(string model) {
        }

        public void ClearSupportedInstModels() {
            _supportedInstrument.Clear();
        }

        /// <summary>
        /// Empty list means no model is supported.
        /// </summary>
        public bool IsSupported(string model) {
            foreach (string e in this._supportedInstrument) {
                if (String.Compare(e, model, true) == 0) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Spaces are stripped first, so "C. 05.00" reads as "C.05.00". With no minimum set, every
        /// version passes.
        /// </summary>
        public bool IsFirmwareVersionSupported(string version) {
            version = version.Replace(" ", "");
            if (this._frmVersion == null) {
                return true;
            }
            string[] minimumParts = this._frmVersion.Split(new char[] {
                        '.'});
            string[] givenParts = version.Split(new char[] {
                        '.'});
            // Only the parts both versions have are compared, so "C.05" against a minimum of
            // "C.05.00" passes.
            int count = Math.Min(givenParts.Length, minimumParts.Length);
            if (count < 1) {
                return false;
            }
            for (int i = 0; i < count; i++) {
                string minimumPart = minimumParts[i];
                string givenPart = givenParts[i];
                // The first part that differs decides. If both parts parse as integers they
                // compare numerically, so "05" equals "5". Otherwise the parse throws and they
                // compare as case-insensitive strings. Against a minimum of "C.05.00", "C.03.50"
                // gives: "C" equals "C", then 3 < 5, so false. "B.05.00" fails at "B" < "C".
                try {
                    int minimum = int.Parse(minimumPart);
                    int given = int.Parse(givenPart);
                    if (given > minimum) {
                        return true;
                    }
                    if (given < minimum) {
                        return false;
                    }
                    continue;
                }
                catch {
                    int order = string.Compare(givenPart, minimumPart, true);
                    if (order > 0) {
                        return true;
                    }
                    if (order < 0) {
                        return false;
                    }
                }
            }
            // Every shared part was equal.
            return true;
        }

        /// <summary>
        /// Case-insensitive, so "e4438c" counts as an ESG.
        /// </summary>
        public static bool IsESG(string model) {
            if (String.Compare("E4433C", model, true) == 0) {
                return true;
            }
            if (String.Compare("E4438C", model, true) == 0) {
                return true;
            }
            return false;
        }

        public static bool IsPSG(string model) {
            if (String.Compare("E8267C", model, true) == 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A VISA resource string on GPIB board 0.
        /// </summary>
        public static string DefaultSG {
            get {
                return "GPIB0::19::INSTR";
            }
        }

        public static string DefaultSA {
            get {
                return "GPIB0::18::INSTR";
            }
        }
    }
}
