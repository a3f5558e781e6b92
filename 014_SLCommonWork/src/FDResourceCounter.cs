/*
 * Holds locks on one software ID through FDExtFace's security interface, keeping one
 * Com_SLResourceHolder per granted lock. Locks are released newest first. ErrorText records why
 * the last failed Add or Remove stopped.
 */
using SLCommonWork.ComWrappers;
using System.Collections.Generic;

namespace SLCommonWork
    {
    public class FDResourceCounter
        {
        public readonly uint Id;
        List<Com_SLResourceHolder> List;
        public string ErrorText;
        public FDResourceCounter(uint id)
            {
            List = new List<Com_SLResourceHolder>();
            Id = id;
            }
        public int Count { get => List.Count; }
        public bool Add()
            {
            var res = new Com_SLResourceHolder();
            int ret = 0;
            FDExtFace.Instance.Security.LockSoftwareID(Id, res.ComObject, out ret);
            if (FDExtFace.Instance.Security.LastError)
                {
                ErrorText = FDExtFace.Instance.Security.ErrorReport();
                return false;
                }
            // A zero result without a COM error means the lock was refused; the new holder is then
            // discarded and not counted.
            if (ret == 0)
                {
                ErrorText = "Rejected";
                return false;
                }
            List.Add(res);
            return true;
            }
        /// <summary>
        /// Releases the newest holder; an empty list counts as success. On failure the holder stays
        /// listed, so a later Remove retries it.
        /// </summary>
        public bool Remove()
            {
            if (List.Count == 0)
                return true;
            FDExtFace.Instance.Security.UnlockSoftwareID(Id, List[List.Count - 1].ComObject);
            if (FDExtFace.Instance.Security.LastError)
                {
                ErrorText = FDExtFace.Instance.Security.ErrorReport();
                return false;
                }
            List.RemoveAt(List.Count - 1);
            return true;
            }
        public void RemoveAll()
            {
            // Runs Remove once per holder present at the start and ignores failures, so Count may
            // stay above zero.
            for (int i = Count; i > 0; i--)
                Remove();
            }
        public int GetAll()
            {
            // Locks until the first refusal or error. Every failed Add sets ErrorText, so
            // afterwards it holds the reason the loop stopped.
            while (Add())
                ;
            return Count;
            }
        }
    }
