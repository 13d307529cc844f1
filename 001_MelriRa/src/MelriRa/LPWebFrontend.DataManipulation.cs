// Written for this build from its callers (the first commit uses LPWebFrontend.DataManipulation but does not
// hold it): the value/display mappings of the grid and info-box fields as MKDataManipulation.ManipulationField.
using MKDataManipulation;
using SelvaLix.Impl;

namespace MelriRa
{
    public partial class LPWebFrontend
    {
        private LPWebDataManipulation dataManipulation;

        /// <summary>
        /// The mappings in the frontend's language; made again when the language changes.
        /// </summary>
        public LPWebDataManipulation DataManipulation
        {
            get
            {
                if (dataManipulation == null || dataManipulation.Language != Language)
                {
                    dataManipulation = new LPWebDataManipulation(Language);
                }
                return dataManipulation;
            }
        }
    }

    public class LPWebDataManipulation
    {
        public string Language { get; }

        /// <summary>
        /// tblWASRequest.Result: the licence result codes with the texts CompanyInformationView shows for them;
        /// other codes show as they are.
        /// </summary>
        public ManipulationField RequestResult { get; }

        /// <summary>tblWASActivation.KeyType: 1 activation key, 2 serial number.</summary>
        public ManipulationField KeyType { get; }

        /// <summary>tblWASActivation.IsLocked as read (True/False, or 1/0).</summary>
        public ManipulationField IsLocked { get; }

        /// <summary>Dates and request types are shown as stored.</summary>
        public ManipulationField DateTime { get; }
        public ManipulationField RequestType { get; }

        private static readonly int[,] ResultTexts =
        {
            { 3002, 2018 }, { 3003, 2019 }, { 3004, 2020 }, { 3005, 2021 }, { 3006, 2022 }, { 3007, 2023 }, { 3008, 2024 },
            { 3009, 2025 }, { 3010, 2026 }, { 3011, 2027 }, { 3012, 2028 }, { 3013, 2029 }, { 3014, 2030 }, { 3015, 2031 },
            { 3016, 2032 }, { 3017, 2033 }, { 3018, 2013 }, { 3020, 2035 }, { 3021, 2053 }, { 3030, 2036 }, { 3040, 2045 },
            { 3997, 2058 }, { 3998, 2038 }, { 3999, 2037 }
        };

        public LPWebDataManipulation(string language)
        {
            Language = language;
            KeyType = new ManipulationField("KeyType", "KeyType");
            KeyType.Add(new ManipulationItem { DatabaseValue = "1", DisplayValue = LanguageCollection.getTextForID(language ?? "english", 7403) });
            KeyType.Add(new ManipulationItem { DatabaseValue = "2", DisplayValue = LanguageCollection.getTextForID(language ?? "english", 7404) });
            IsLocked = new ManipulationField("IsLocked", "IsLocked");
            IsLocked.Add(new ManipulationItem { DatabaseValue = "True", AlternateDatabaseValue = "1", DisplayValue = LanguageCollection.getTextForID(language ?? "english", 7401) });
            IsLocked.Add(new ManipulationItem { DatabaseValue = "False", AlternateDatabaseValue = "0", DisplayValue = LanguageCollection.getTextForID(language ?? "english", 7402) });
            DateTime = new ManipulationField("DateTime", "DateTime");
            RequestType = new ManipulationField("RequestType", "RequestType");
            RequestResult = new ManipulationField("Result", "Result");
            for (int i = 0; i < ResultTexts.GetLength(0); i++)
            {
                string text = LanguageCollection.getTextForID(language ?? "english", ResultTexts[i, 1]);
                RequestResult.Add(new ManipulationItem { DatabaseValue = ResultTexts[i, 0].ToString(), DisplayValue = string.IsNullOrEmpty(text) ? ResultTexts[i, 0].ToString() : text });
            }
        }
    }
}
