namespace JoinWebUI.Models {
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Net.Http.Headers;
    using System.Security.Cryptography;
    using JoinWebUI.Resources;
    
    /// <summary>
    /// Class to hold RTF, HTML, and Plain text data.
    /// </summary>
    public class DataPersistence
    {
        /// <summary>
        /// No member of this class computes or checks this value, so whoever sets the text fields
        /// must keep it in step with them.
        /// </summary>
        public string HashCode { get; set; }

        /// <summary>
        /// RTF Data
        /// </summary>
        public string RtfData { get; set; }

        /// <summary>
        /// Html version of the rich text in String format.
        /// </summary>
        public string HtmlData { get; set; }

        /// <summary>
        /// text only version of string
        /// </summary>
        public string TextData { get; set; }
    }
}
