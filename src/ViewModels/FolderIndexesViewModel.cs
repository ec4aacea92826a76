/*
 * Adds display strings to a folder index model: the index name with a trailing colon, a
 * name-and-value pair, and a formatted value. Only date-typed values are reformatted, and
 * assigning the formatted value writes straight to IndexValue.
 */
using System;
using System.Runtime.CompilerServices;
using IxbeLio.Services;
using static Cabinet.Portable.Models.FolderInfoModel;
using Cabinet.Portable.Models.FolderIndexingSupportModel;

namespace IxbeLio.ViewModels {
    public class FolderIndexesViewModel : FolderInfoIndexesModel {
        public string IndexNameWithColon{
            get{ return $"{IndexName}: ";}
        }
        public string IndexNameAndValue{
            get{ return $"{IndexName}: {IndexValue}";}
        }      
        /// <summary>
        /// Formatted index value for display purpose
        /// </summary>
        public string FormattedIndex{
            // The setter stores raw text, so reading a date back may give different text.
            set{ IndexValue = value; }
            get{
                var formattedValue = "";
                // Type is cast to FieldType, and every branch but Date returns IndexValue
                // unchanged, including values that match no case.
                switch ((FieldType)Type) {
                    case FieldType.Percentage:
                        formattedValue = IndexValue;
                        break;
                    case FieldType.Amount:
                        formattedValue = IndexValue;
                        break;
                    case FieldType.Double:
                        formattedValue = IndexValue;
                        break;
                    case FieldType.Single:
                        formattedValue = IndexValue;
                        break;
                    case FieldType.Date:
                        try{
                            // Blank text is returned untrimmed; other text is trimmed, parsed with
                            // the current culture and shown in its short date pattern.
                            formattedValue = string.IsNullOrWhiteSpace(IndexValue.Trim())? IndexValue: Convert.ToDateTime(IndexValue.Trim()).ToString("d");
                        } 
                        catch (Exception) {
                            // Unparseable text, or a null value whose Trim throws, falls back to
                            // the raw value.
                            formattedValue = IndexValue;                             
                        }
                        break;
                    case FieldType.Numeric:
                        formattedValue = IndexValue;
                        break;
                    default:
                        formattedValue = IndexValue;
                        break;
                }
                return formattedValue;
            }
        } 
    }
}
