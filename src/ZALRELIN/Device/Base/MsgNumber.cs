using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A number of a message thread: as written, in its raw (uncanonical) form, and the country it
    /// belongs to.
    /// </summary>
    public class MsgNumber : IMsgNumber
    {
        public MsgNumber(string number, string unCanonNumber, string country)
        {
            this.Number = number;
            this.UnCanonNumber = unCanonNumber;
            this.Country = country;
        }

        public string Number { get; set; }

        public string UnCanonNumber { get; set; }

        public string Country { get; set; }

        /// <summary>
        /// The number in international form (validNumber), its raw form (rawNumber: the raw
        /// number kept with it, else the national part of an international number, else the
        /// number itself) and its region (regionName: the country kept with it, else the one of
        /// its calling code, else defaultRegion).
        /// </summary>
        public void GetAll(string defaultRegion, out string validNumber, out string rawNumber, out string regionName)
        {
            string parsedRegion, parsedRaw;
            bool international = TelephoneUtils.ParseNumber(this.Number, out parsedRegion, out parsedRaw);
            if (!string.IsNullOrEmpty(this.Country))
            {
                regionName = this.Country;
            }
            else if (international)
            {
                regionName = parsedRegion;
            }
            else
            {
                regionName = defaultRegion;
            }
            rawNumber = !string.IsNullOrEmpty(this.UnCanonNumber) ? this.UnCanonNumber : parsedRaw;
            validNumber = TelephoneUtils.CombineNumber(this.Number, regionName);
        }
    }

    /// <summary>
    /// The numbers of a message thread.
    /// </summary>
    public class MsgNumberList : List<IMsgNumber>, IMsgNumberList
    {
        /// <summary>
        /// Adds the numbers, with no raw form or country. A null array adds nothing.
        /// </summary>
        public void Add(string[] numbers)
        {
            this.Add(numbers, null, null);
        }

        /// <summary>
        /// Adds the numbers with the country at the same index (none where countries is shorter).
        /// </summary>
        public void Add(string[] numbers, string[] countries)
        {
            this.Add(numbers, null, countries);
        }

        /// <summary>
        /// Adds the numbers with the raw form and the country at the same index (none where an
        /// array is null or shorter).
        /// </summary>
        public void Add(string[] numbers, string[] unCanonNumbers, string[] countries)
        {
            if (numbers == null)
            {
                return;
            }
            for (int i = 0; i < numbers.Length; i++)
            {
                string unCanon = unCanonNumbers != null && i < unCanonNumbers.Length ? unCanonNumbers[i] : null;
                string country = countries != null && i < countries.Length ? countries[i] : null;
                this.Add(new MsgNumber(numbers[i], unCanon, country));
            }
        }

        /// <summary>
        /// Replaces the numbers with copies of the source's numbers; a null source leaves the
        /// list empty.
        /// </summary>
        public void Assign(IMsgNumberList source)
        {
            this.Clear();
            if (source != null)
            {
                foreach (IMsgNumber number in source)
                {
                    this.Add(new MsgNumber(number.Number, number.UnCanonNumber, number.Country));
                }
            }
        }
    }
}
