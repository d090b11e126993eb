/*
 * Generates script text for a partial converter class. When the option file sets the flag for
 * clearing modal words in cycles, or its "tool change clear" block has elements, it builds a
 * ClearModalWords script function, appends it and the ClearModality resource to the script, and
 * adds calls to it in the EY, LT and LF command functions. Two helpers turn a key or code into a
 * parameter name. A third adds a slave command's AdvancedResponse call to a master command's
 * script. All of them read or extend the shared m_ductPostOptFile, m_optFile and m_cmdFunctions.
 */
using System;
using System.Text;

using Optfile = Veltelio.Postprocessor.Dom.Optfile;

namespace Veltelio.Postprocessor.Dom.DuctPostImporter
{
    public partial class domDuctPostConverter : IDPOptfileVisitor, IExpressionVisitor
    {
        #region "Общее"

        /// <summary>
        /// Очиска модальных слов + особенные
        /// </summary>
        protected void ConvertModalWordsClearing()
        {
            // The flag is held as an object and unboxed here, so it must contain a bool.
            bool clearModalWords = (bool)m_ductPostOptFile.Flags["clear modal words for cycles"];
            // Any element in this block counts as a request to clear modal words after a tool
            // change.
            bool toolChangeClear = m_ductPostOptFile.Blocks["tool change clear"].Elements.Count > 0;

            if ((clearModalWords == true) || (toolChangeClear == true)){
               
                // The header is the builder's initial text, so the brace added next lands on the
                // same line, giving "function ClearModalWords(){".
                StringBuilder funcBody = new StringBuilder("function ClearModalWords()");
                funcBody.AppendLine("{");
                foreach(domWord word in m_ductPostOptFile.Words.Values){
                    if (word.IsSystem){
                        // Modal and permanent are each read from both the metric and the imperial
                        // format and merged by GetFormatPropertyValue, which also gets the word
                        // name and property name.
                        bool modal = GetFormatPropertyValue<bool>(word.MetricFormat.GetModal(word, m_blockOrder),
                            word.ImperialFormat.GetModal(word, m_blockOrder), word.Name, "modal");
                        bool permanent = GetFormatPropertyValue<bool>(word.MetricFormat.GetPermanent(word), 
                            word.ImperialFormat.GetPermanent(word), word.Name, "permanent");
                        
                        // Only modal, non-permanent words with a parameter are cleared, because
                        // every emitted call needs the parameter's name.
                        if ((modal == true) && (permanent == false) && (word.Parameter != null)){
                            Optfile.domParameterValueBase paramInitValue = word.Parameter.ParameterValue;
                            // The default becomes script literal text. Strings are quoted, other
                            // non-group values stay as they are (a default of 0 is emitted as 0),
                            // and group values become "NULL" unless they are Coolant Mode or Data
                            // Type.
                            string defaultValue = paramInitValue.DefaultValue.ToString();
                            if (paramInitValue.IsString == true){
                                defaultValue = "\"" + defaultValue + "\"";
                            } else if (paramInitValue.IsGroup == true){
                                defaultValue = "\"NULL\"";
                                if (word.Parameter.Name.Equals("Coolant Mode")){
                                    defaultValue = "\"OFF\"";
                                }
                                if (word.Parameter.Name.Equals("Data Type")){
                                    defaultValue = "\"ABSOLUTE\"";
                                }
                            }

                            // The rapid word and the X, Y and Z words are not reset to a default.
                            // They are only marked as not updated.
                            if ((word == m_ductPostOptFile.Codes["rapid"].Word) ||
                                (word == m_ductPostOptFile.Keys["x coordinate"].Word) ||
                                (word == m_ductPostOptFile.Keys["y coordinate"].Word) ||
                                (word == m_ductPostOptFile.Keys["z coordinate"].Word)){
                                    funcBody.AppendLine(string.Format("  SetUpdatedProperty(\"%p({0})%\", false);",
                                        word.Parameter.Name));
                            } else if ((word == m_ductPostOptFile.Keys["azimuth axis"].Word) ||
                                       (word == m_ductPostOptFile.Keys["elevation axis"].Word)){
                                    // The azimuth and elevation words are reset only in 3AXIS
                                    // mode. In any other axis mode they are just marked as not
                                    // updated.
                                    funcBody.AppendLine("  if(GetParam(\"%p(Axis Mode)%\") != \"3AXIS\") {");
                                    funcBody.AppendLine(string.Format("    SetUpdatedProperty(\"%p({0})%\", false);",
                                        word.Parameter.Name));
                                    funcBody.AppendLine("  } else { ");
                                    funcBody.AppendLine(string.Format("    ClearModality(\"%p({0})%\", {1});",
                                        word.Parameter.Name, defaultValue));
                                    funcBody.AppendLine("  }");
                            } else if (word.Name == "M1"){
                                    // The M1 word is reset only while the script variable
                                    // m_b_first_move_never_call is false.
                                    funcBody.AppendLine("  if(!m_b_first_move_never_call){");
                                    funcBody.AppendLine(string.Format("    ClearModality(\"%p({0})%\", {1});",
                                        word.Parameter.Name, defaultValue));
                                    funcBody.AppendLine("  }");
                            } else{
                                    funcBody.AppendLine(string.Format("  ClearModality(\"%p({0})%\", {1});",
                                        word.Parameter.Name, defaultValue));
                            }
            
                        }
                    }
                }
                funcBody.AppendLine("}");
                // The generated function goes into the script first, then the ClearModality
                // resource that provides the helper it calls.
                m_optFile.Script.AppendUiText(funcBody.ToString());

                m_optFile.Script.AppendUiText(Properties.Resources.ClearModality);
               
                if (clearModalWords){
                    // The cycle flag puts the call in the body of EY. The tool-change block puts
                    // it at the end of both LT and LF.
                    m_cmdFunctions.Get("EY").Body.AppendLine("  ClearModalWords();");
                }

                if (toolChangeClear){
                    m_cmdFunctions.Get("LT").End.AppendLine("  ClearModalWords();");
                    m_cmdFunctions.Get("LF").End.AppendLine("  ClearModalWords();");

                }
            }
        }

        #endregion

        #region "Оппределение параметров по ключу (коду)"

        /// <summary>
        /// Взять имя параметра по ключу.
        /// </summary>
        /// <returns>Имя параметра</returns>
        private string GetParamNameByKey(string a_key)
        {
            if (m_ductPostOptFile.Keys.ContainsKey(a_key) == false)
            {
                throw (new Exception("A key not found in DuctPost option file."));
            }

            // The parameter of the key's word is used when the key has a word; otherwise the key's
            // own parameter is used.
            return (m_ductPostOptFile.Keys[a_key].Word == null) ? m_ductPostOptFile.Keys[a_key].Parameter.Name: 
                m_ductPostOptFile.Keys[a_key].Word.Parameter.Name;
        }

        /// <summary>
        /// Взять имя параметра по коду.
        /// </summary>
        /// <returns>Имя параметра.</returns>
        private string GetParamNameByCode(string a_code)
        {
            if (m_ductPostOptFile.Codes.ContainsKey(a_code) == false)
            {
                throw (new Exception("A code not found in DuctPost option file."));
            }
            // The parameter of the code's word is used when the code has a word; otherwise the
            // parameter of its code group is used.
            return (m_ductPostOptFile.Codes[a_code].Word == null) ? m_ductPostOptFile.Codes[a_code].CodeGroup.Parameter.Name: 
                m_ductPostOptFile.Codes[a_code].Word.Parameter.Name;
        }

        #endregion

        #region "Вспомогательные методы"

        /// <summary>
        /// Вставить вложенную команду в скрипт команды мастера, с ApdAdvResp.
        /// </summary>
        /// <param name="a_masterCommand">Команда-мастер</param>
        /// <param name="a_slaveCommand">Команда-слейв</param>
        private void InsertNestedCommandInScript(Optfile.domCommandBase a_masterCommand, 
            Optfile.domCommandBase a_slaveCommand)
        {
            // The line goes into the start of the master's function. For a slave named S it emits
            // sRes += AdvancedResponse("%b(S)%"); so the slave's response is added to the master's
            // result.
            m_cmdFunctions.Get(a_masterCommand.Id).Start.AppendLine(string.Format("sRes += AdvancedResponse(\"%b({0})%\");", a_slaveCommand.Name));
        }
        #endregion
    }
}
