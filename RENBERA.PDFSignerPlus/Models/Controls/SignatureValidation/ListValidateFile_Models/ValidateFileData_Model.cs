using System;
using System.Collections.Generic;

namespace RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation.ListValidateFile_Models
{
    /// <summary>
    /// Výsledek ověření jednoho souboru (seznam ověřených souborů)
    /// </summary>
    public class ValidateFileData_Model
    {
        public enum eFileTypes
        {
            PDF,
            Other
        }

        /// <summary>
        /// A new Guid per instance. It identifies this result object, not the file: validating the
        /// same file twice gives two ids.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
        public string FileName { get; set; }
        public eFileTypes FileType { get; set; }
        public bool ValidationSuccess { get; set; }
        public bool ValidationWithDocumentTimestampNotSupported { get; set; }
        /// <summary>
        /// Get-only and never null. Callers add signatures to this list.
        /// </summary>
        public List<ValidateSignature_Model> Signatures { get; } = new List<ValidateSignature_Model>();

        /// <summary>
        /// Runs the setter on this instance and returns it, so creating and filling fit in one
        /// expression.
        /// </summary>
        public ValidateFileData_Model Set(Action<ValidateFileData_Model> set)
        {
            set(this);
            return this;
        }
    }
}
