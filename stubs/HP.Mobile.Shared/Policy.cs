// Stand-in for the shared policy reader: reads named values from the policy document it is given,
// <Policies><Name>value</Name>...</Policies>.
using System.Xml;

namespace HP.Mobile.Shared
{
    public enum enPolicyType
    {
        PolicyTypePreferred
    }

    public class Policy
    {
        private readonly XmlDocument xdocPolicies = new XmlDocument();

        public Policy(string sXml)
        {
            xdocPolicies.LoadXml(sXml);
        }

        /// <summary>
        /// Sets sValue to the named policy's text and returns true; leaves sValue as it is and
        /// returns false when the document doesn't hold the name.
        /// </summary>
        public bool Get(string sName, ref string sValue, ref enPolicyType ePolicyType)
        {
            XmlElement policy = xdocPolicies.DocumentElement[sName];
            if (policy == null)
            {
                return false;
            }
            sValue = policy.InnerText;
            return true;
        }
    }
}
