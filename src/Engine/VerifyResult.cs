/*
 * Collects verification and download results as VerifyResultItem messages and also keeps a
 * separate set of the source objects that produced them. Each internal subclass builds its text in
 * a static helper whose result goes to the base constructor, prefixing a pattern or pulse name.
 * VerifyResultCollection.Add(VerifyResultItem) stores the item and registers its Source in a
 * VerifiedObjectCollection, which ignores null and duplicate sources. Add(string) stores a
 * sourceless item and nothing else. IsSucceed judges the whole collection by its first item alone.
 */
using System;
using System.Collections;

namespace SolleTix.Engine
{
	#region VerifyResultCollection
	public class VerifyResultCollection: CollectionBase
	{
        /// <summary>
        /// Holds the sources of items added through Add(VerifyResultItem), each stored once.
        /// IsObjectVerified reads it and Reset clears it.
        /// </summary>
        VerifiedObjectCollection _verifiedObjects = new VerifiedObjectCollection();

        public VerifyResultCollection()
        {
        }

        public void Add(VerifyResultItem item)
        {
            if (item == null) return;

            List.Add(item);
            _verifiedObjects.Add(item.Source);
        }

        /// <summary>
        /// Creates an item with a null source and, unlike the other overload, leaves the
        /// verified-object set unchanged.
        /// </summary>
        public void Add(string message)
        {
            VerifyResultItem item = new VerifyResultItem(message);
            List.Add(item);
        }

        /// <summary>
        /// Clears the items and the verified sources together, so IsObjectVerified matches the item
        /// list afterwards.
        /// </summary>
        public void Reset()
        {
            List.Clear();
            _verifiedObjects.Reset();
        }

        /// <summary>
        /// Builds a new array on every get, in insertion order. An empty collection yields an empty
        /// array.
        /// </summary>
        public string[] Descriptions
        {
            get
            {
                int count = List.Count;
                string[] des = new string[count];
                for(int i=0; i<count; i++)
                {
                    des[i] = this[i].Description;
                }

                return des;
            }
        }

        /// <summary>
        /// The as cast returns null for a slot holding something other than a VerifyResultItem. An
        /// out-of-range index throws from the underlying list.
        /// </summary>
        public VerifyResultItem this[int index]
        {
            get
            {
                return List[index] as VerifyResultItem;
            }
        }

        public bool IsObjectVerified(object itemSource)
        {
            return _verifiedObjects.IsVerified(itemSource);
        }

        /// <summary>
        /// Only the first item decides. An empty collection counts as success, and so does a first
        /// item of the success or download-complete kind, even when later items are errors.
        /// </summary>
        public bool IsSucceed
        {
            get
            {
                if(List.Count < 1)	
                    return true;

                if(List[0] is VerifyResultItem_Succeed || List[0] is DownloadComplete)
                    return true;

                return false;
            }
        }
    }
    #endregion

    #region VerifyResultItem
    public class VerifyResultItem
	{
		private object  _source;
		private string _message;

		public VerifyResultItem(object source, string message)
		{
            _source = source;
			_message = message;
		}

        public VerifyResultItem(string message)
        {
            _source = null;
            _message = message;
        }


		/// <summary>
		/// Description and Message return the same stored text.
		/// </summary>
		public string Description
		{
			get
			{
				return _message;
			}
		}

        public object Source
        {
            get
            {
                return _source;
            }
        }

        public string Message
        {
            get
            {
                return _message;
            }
        }
    }
    #endregion

    #region Internal VerifyResultItem classes
    class VerifyResultItem_Pattern : VerifyResultItem
    {
        /// <summary>
        /// When source is not a PatternGenerator, the message is kept as it is. Otherwise, name
        /// "P1" and text "bad" give Pattern: "P1": bad.
        /// </summary>
        static string MakeMessage(object source, string message)
        {
            PatternGenerator p = source as PatternGenerator;
            if(p==null)
                return message;

            string msg = "Pattern: \"" +  p.Name + "\": " + message;

            return msg;
        }

        public VerifyResultItem_Pattern(object source, string message) : base(source, MakeMessage(source, message))
        {
        }
    }

    class VerifyResultItem_Pulse : VerifyResultItem
    {
        /// <summary>
        /// The source argument is not used. Only pulseName goes into the prefix.
        /// </summary>
        static string MakeMessage(object source, string pulseName, string message)
        {
             string msg = "Pulse: \"" +  pulseName + "\": " + message;

            return msg;
        }

        public VerifyResultItem_Pulse(object source, string pulseName, string message) : base(source, MakeMessage(source, pulseName,message))
        {
        }
    }

    class VerifyResultItem_PatternItem : VerifyResultItem
    {
        /// <summary>
        /// Converts the zero-based index to one-based for display. Index 0, pattern "P1" and text
        /// "x" give Pattern: "P1"-&gt;Item 1: x.
        /// </summary>
        static string MakeMessage(int index, string patternName, string message)
        {
            index++;

            string msg = "Pattern: \"" +  patternName + "\"->Item " + index.ToString() + ": " + message;

            return msg;
        }

        public VerifyResultItem_PatternItem(object source, int index, string patternName, string message) : base(source, MakeMessage(index,patternName, message))
        {
        }
    }

    class VerifyResultItem_Succeed : VerifyResultItem
    {
        /// <summary>
        /// A non-null message is followed directly by "Estimated number of samples", with no
        /// separator added. A null message with 1000 and 3 ends with "samples: 1000, Estimated
        /// number of segments: 3".
        /// </summary>
        static string MakeMessage(string patternName, string message, long estPts, int estSeg)
        {
			string msg;
            if(message==null)
                msg = "Pattern: \"" +  patternName + "\" verification completed. Estimated number of samples: " + estPts.ToString() + ", Estimated number of segments: " + estSeg.ToString();
			else
				msg = "Pattern: \"" +  patternName + "\" verification completed. " + message + "Estimated number of samples: " + estPts.ToString() + ", Estimated number of segments: " + estSeg.ToString();

            return msg;
        }

        /// <summary>
        /// The source is always null, so success items never register a verified object.
        /// </summary>
        public VerifyResultItem_Succeed(string patternName, string message, long estPts, int estSeg) : base(null, MakeMessage(patternName, message, estPts, estSeg))
        {
        }
    }


    class DownloadComplete : VerifyResultItem
    {
        static string MakeMessage(string patternName, string message)
        {
			string msg;
            if(message==null)
                msg = "Pattern: \"" +  patternName + "\" Downloading completed.";
			else
				msg = "Pattern: \"" +  patternName + "\" Downloading completed. " + message;

            return msg;
        }

        public DownloadComplete(string patternName, string message) : base(null, MakeMessage(patternName, message))
        {
        }
    }
    #endregion

    #region VerifiedObjectCollection
    /// <summary>
    /// Stores each non-null source once. Equality is tested through IList.IndexOf, which uses
    /// Equals.
    /// </summary>
    class VerifiedObjectCollection : CollectionBase
    {
        public VerifiedObjectCollection()
        {
        }

        public void  Reset()
        {
            List.Clear();
        }

        public void Add(object  verifiedSource)
        {
            if(verifiedSource==null) return;
            if(IsVerified(verifiedSource)) return;

            List.Add(verifiedSource);
        }

        public bool  IsVerified(object source)
        {
            // Null is never reported as verified, which matches Add refusing null.
            if(source==null) return false;

            if(List.IndexOf(source)>=0)
                return true;
            else
                return false;
        }

    }
    #endregion
}
