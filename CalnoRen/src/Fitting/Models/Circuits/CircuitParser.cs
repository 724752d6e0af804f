/*
 * Converts between a CircuitDesigner's circuit and a text code. In that code, letters stand for
 * elements, parentheses list parallel branches, and square brackets group a series run inside one
 * branch. ParseCircuit turns the design into one-character tokens, and CDCtoRTFstring renders them
 * in an RTF template; in the other direction, text is split into tokens, checked by IsParsable and
 * rebuilt through BuildCircuit. Edits change the shared unParsedCDC list, while cdcQue keeps one
 * value record per element token in text order, so RestoreElementValues can copy the old values
 * onto the rebuilt elements. Invalid text comes back as RTF; valid text refills the design and
 * empties the token list.
 */
using CalnoRen.Fitting.Models.Circuits.Elements;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace CalnoRen.Fitting.Models.Circuits
{
    /// <summary>
    /// An instance keeps its token list, value queue and cdc text between calls, so it is tied to
    /// the one designer given to its constructor.
    /// </summary>
    public class CircuitParser
    {
        /// <summary>
        /// Its CircuitDesign is read to produce tokens and is cleared and refilled on every
        /// successful parse. The attribute only hides the field from debugger variable windows.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CircuitDesigner circuitDesigner;
        /// <summary>
        /// RTF template holding a single '@' marker; tokens are inserted at basePos, the offset of
        /// that marker.
        /// </summary>
        protected string baseFormatString;
        protected int basePos;
        /// <summary>
        /// Plain code text, rebuilt by each CDCtoRTFstring call from the last character of every
        /// token. It stays null until the first conversion.
        /// </summary>
        protected string cdc;
        /// <summary>
        /// Result of the last IsParsable call, made in InsertCharacter and RemoveCharacter.
        /// </summary>
        protected bool parsableCDC = true;
        /// <summary>
        /// Working tokens, one single-character string per symbol. An empty list means the next
        /// edit regenerates the tokens from the design, because a successful parse clears it.
        /// </summary>
        protected List<string> unParsedCDC = new List<string>();
        /// <summary>
        /// ParseCircuit picks entries by position: indices 0 to 9 are element letters, and 10 to 13
        /// are '(', ')', '[' and ']'. Reordering the array changes the text it produces.
        /// </summary>
        protected string[] parsableCharacters = new string[] { "R", "C", "L", "W", "Q", "T", "O", "G", "N", "M", "(", ")", "[", "]" };
        /// <summary>
        /// The ten element letters. Only tokens whose last character is one of these get a cdcQue
        /// entry.
        /// </summary>
        protected string[] parsableComponents = new string[] { "R", "C", "L", "W", "Q", "T", "O", "G", "N", "M" };
        /// <summary>
        /// One record per element token, in left-to-right text order. Element values ride here
        /// through a rebuild, and a record is matched to its element by position alone.
        /// </summary>
        protected List<CDCQueItem> cdcQue = new List<CDCQueItem>();

        /// <summary>
        /// Leaves circuitDesigner, baseFormatString and basePos unset, so a derived type using this
        /// constructor must supply them before converting or editing.
        /// </summary>
        protected CircuitParser() { }

        public CircuitParser(CircuitDesigner cd)
        {
            this.circuitDesigner = cd;

            // Must run before any RTF conversion, since CDCtoRTFstring inserts at basePos.
            SetFormatString();
        }

        /// <summary>
        /// Only CDCtoRTFstring writes cdc. After an edit that succeeds and returns an empty string,
        /// this still holds the text from the earlier conversion.
        /// </summary>
        public string CDC
        {
            get { return cdc; }
        }

        /// <summary>
        /// Uses a throwaway designer and parser, so no editing state is shared. A null or
        /// unparsable string leaves the designer as ClearCircuit left it, and
        /// RemoveLastParallelGroup is applied in every case before the design is returned.
        /// </summary>
        public static List<ISubGroup> GetCircuitFromCDC(string cdc)
        {
            CircuitDesigner cd = new CircuitDesigner(false);
            CircuitParser p = new CircuitParser(cd);
            p.ParseString(cdc);
            cd.RemoveLastParallelGroup();
            return cd.CircuitDesign;
        }

        private void SetFormatString()
        {
            baseFormatString = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1033{\\fonttbl{\\f0\\fswiss\\fcharset0 Microsoft Sans Serif;}{\\f1\\fnil\\fcharset2 Symbol;}}" + Environment.NewLine +
                                "{\\colortbl ;\\red255\\green0\\blue0;\\red0\\green128\\blue0;\\red0\\green0\\blue255;\\red128\\green0\\blue128;\\red255\\green128\\blue0;\\red128\\green128\\blue0;}" + Environment.NewLine +
                                "{\\*\\generator Msftedit 5.41.21.2510;}\\viewkind4\\uc1\\pard\\cf0\\f0\\fs20 @}";
            // Each token is later inserted at this offset, so every token ends up ahead of the '@'
            // marker.
            basePos = baseFormatString.IndexOf("@", StringComparison.Ordinal);
        }

        public string CircuitToString(List<ISubGroup> circuitDesign)
        {
            // Resets the editing state, so the next edit regenerates tokens and values from the
            // design. The tokens produced below are only rendered, not stored in unParsedCDC.
            unParsedCDC.Clear();
            cdcQue.Clear();

            var parsedCDC = ParseCircuit(circuitDesign);
            return CDCtoRTFstring(parsedCDC);
        }

        /// <summary>
        /// Walks the tokens backwards and inserts each one at the same basePos, so earlier tokens
        /// push later ones right and the final order matches the list. For example,
        /// ["R","(","C",")"] puts R(C) ahead of '@', and cdc becomes "R(C)". Each token must be
        /// non-empty, because Last throws on an empty string.
        /// </summary>
        protected string CDCtoRTFstring(List<string> cs)
        {
            cdc = string.Empty;
            string rtfString = baseFormatString;

            for (int i = cs.Count - 1; i > -1; i--)
            {
                rtfString = rtfString.Insert(basePos, cs[i]);
                cdc = cdc.Insert(0, cs[i].Last().ToString());
            }

            return rtfString;
        }

        /// <summary>
        /// Depth-first walk of the design. An element group becomes the letter for its first
        /// element's type, a parallel group becomes '(' followed by its branches and ')', and
        /// groups of any other type produce no token.
        /// </summary>
        protected virtual List<string> ParseCircuit(List<ISubGroup> grpList)
        {
            List<string> cs = new List<string>();

            for (int i = 0; i < grpList.Count; i++)
            {
                if (grpList[i].GroupType == GroupTypes.ElementGroup)
                {
                    switch (grpList[i].Elements[0].ElementType)
                    {
                        case ElementTypes.Resistance:
                            cs.Add(parsableCharacters[0]);
                            break;
                        case ElementTypes.Capacitance:
                            cs.Add(parsableCharacters[1]);
                            break;
                        case ElementTypes.Inductance:
                            cs.Add(parsableCharacters[2]);
                            break;
                        case ElementTypes.WarburgComponent:
                            cs.Add(parsableCharacters[3]);
                            break;
                        case ElementTypes.ConstantPhaseElement:
                            cs.Add(parsableCharacters[4]);
                            break;
                        // WarburgShort takes index 6 ('O') and WarburgOpen index 5 ('T'),
                        // crosswise to the array order. This matches the letters that BuildCircuit
                        // and QueueElement read back.
                        case ElementTypes.WarburgShort:
                            cs.Add(parsableCharacters[6]);
                            break;
                        case ElementTypes.WarburgOpen:
                            cs.Add(parsableCharacters[5]);
                            break;
                        case ElementTypes.Gerischer:
                            cs.Add(parsableCharacters[7]);
                            break;
                        case ElementTypes.BisquertShort:
                            cs.Add(parsableCharacters[8]);
                            break;
                        case ElementTypes.BisquertOpen:
                            cs.Add(parsableCharacters[9]);
                            break;
                    }
                }
                else if (grpList[i].GroupType == GroupTypes.ParallelGroup)
                {
                    cs.Add(parsableCharacters[10]);
                    // Each entry of ParallelSeries is one branch: a list of subgroups in series.
                    foreach (List<ISubGroup> subgList in grpList[i].ParallelSeries)
                    {
                        // A branch is wrapped in brackets when it has several subgroups and its
                        // first subgroup is not an element group. The second test applies only to
                        // a connector-led branch of more than three subgroups.
                        if ((subgList.Count > 1 && subgList[0].GroupType != GroupTypes.ElementGroup) || (subgList.Count > 3 && subgList[0].GroupType == GroupTypes.ConnectorGroup))
                        {
                            cs.Add(parsableCharacters[12]);
                            cs.AddRange(ParseCircuit(subgList));
                            //if more than two SubGroups in Parallel we need to use square brackets around the sub circuit otherwise the parser can not understand it as it is 1 group with 3 or more subgroups
                            cs.Add(parsableCharacters[13]);
                        }
                        else
                        {
                            // An unwrapped branch's tokens are spliced in directly. On the way
                            // back, SplitSeries makes every top-level token inside parentheses its
                            // own branch, so only a branch that yields a single token or a
                            // bracketed run reads back as one branch.
                            cs.AddRange(ParseCircuit(subgList));
                        }
                    }
                    cs.Add(parsableCharacters[11]);
                }
            }

            return cs;
        }

        /// <summary>
        ///  Inserts the text at the specified string position and returns a new base formatted RTF string.
        /// </summary>
        /// <param name="key">this is the key that will be inserted into the parsed CDC string</param>
        /// <param name="index">This is the position to insert the key into the string</param>
        /// <returns>string[] where [0] is the index (for text where to place the cursor at [type any string here to turn to int32])  and [1] is the RichTextFormated string</returns>
        public virtual string[] InsertCDC(char key, int index)
        {
            string[] keyPress = new string[2];
            // Works on a copy of the design list, so ParseCircuit does not walk the designer's own
            // list.
            List<ISubGroup> design = new List<ISubGroup>();
            design.AddRange(circuitDesigner.CircuitDesign);
            // Tokens are regenerated from the design only when the list is empty; otherwise the
            // invalid text still being typed is kept and edited.
            unParsedCDC = unParsedCDC.Count == 0 ? ParseCircuit(design) : unParsedCDC;

            // Valid text ignores ')' and ']', since a stray closer could only unbalance it. A '('
            // or '[' typed into valid text leaves it invalid until the closer arrives in the other
            // branch.
            if (IsParsable())
            {
                // Answer for an ignored key: "-1" in slot 0 and no RTF, because the valid text
                // needs no display.
                keyPress[0] = "-1";
                keyPress[1] = string.Empty;

                if (key == 'R' || key == 'r')
                {
                    // Lowercase and uppercase letters are both accepted and stored uppercase. 'N'
                    // and 'M' cannot be typed here, though IsParsable accepts them.
                    return InsertCharacter(index, 'R', 1);
                }
                else if (key == 'C' || key == 'c')
                {
                    return InsertCharacter(index, 'C', 1);
                }
                else if (key == 'L' || key == 'l')
                {
                    return InsertCharacter(index, 'L', 1);
                }
                else if (key == 'W' || key == 'w')
                {
                    return InsertCharacter(index, 'W', 1);
                }
                else if (key == 'Q' || key == 'q')
                {
                    return InsertCharacter(index, 'Q', 1);
                }
                else if (key == 'T' || key == 't')
                {
                    return InsertCharacter(index, 'T', 1);
                }
                else if (key == 'O' || key == 'o')
                {
                    return InsertCharacter(index, 'O', 1);
                }
                else if (key == 'G' || key == 'g')
                {
                    return InsertCharacter(index, 'G', 1);
                }
                else if (key == '(')
                {
                    return InsertCharacter(index, '(', 1);
                }
                else if (key == '[')
                {
                    return InsertCharacter(index, '[', 1);
                }
                else if (key == '\b')
                {
                    // Backspace at index 0 is ignored. Otherwise RemoveCharacter deletes the token
                    // left of the cursor and reports -1.
                    return index > 0 ? RemoveCharacter(index, -1) : keyPress;
                }
                else
                {
                    return keyPress;
                }
            }
            else
            {
                keyPress[0] = "-1";
                // In the invalid branch, an ignored key still returns the current text rendered,
                // so the display keeps showing it.
                keyPress[1] = CDCtoRTFstring(unParsedCDC);

                if (key == 'R' || key == 'r')
                {
                    return InsertCharacter(index, 'R', 1);
                }
                else if (key == 'C' || key == 'c')
                {
                    return InsertCharacter(index, 'C', 1);
                }
                else if (key == 'L' || key == 'l')
                {
                    return InsertCharacter(index, 'L', 1);
                }
                else if (key == 'W' || key == 'w')
                {
                    return InsertCharacter(index, 'W', 1);
                }
                else if (key == 'Q' || key == 'q')
                {
                    return InsertCharacter(index, 'Q', 1);
                }
                else if (key == 'T' || key == 't')
                {
                    return InsertCharacter(index, 'T', 1);
                }
                else if (key == 'O' || key == 'o')
                {
                    return InsertCharacter(index, 'O', 1);
                }
                else if (key == 'G' || key == 'g')
                {
                    return InsertCharacter(index, 'G', 1);
                }
                else if (key == '(')
                {
                    return InsertCharacter(index, '(', 1);
                }
                else if (key == ')')
                {
                    return InsertCharacter(index, ')', 1);
                }
                else if (key == '[')
                {
                    return InsertCharacter(index, '[', 1);
                }
                else if (key == ']')
                {
                    return InsertCharacter(index, ']', 1);
                }
                else if (key == '\b')
                {
                    return index > 0 ? RemoveCharacter(index, -1) : keyPress;
                }
                else
                {
                    return keyPress;
                }
            }
        }

        public virtual string ParseString(string str)
        {
            // The designer is cleared before the null check, so a null string also empties the
            // circuit.
            circuitDesigner.ClearCircuit();

            if (str == null)
                return string.Empty;

            unParsedCDC.Clear();
            cdcQue.Clear();

            for (int i = 0; i < str.Length; i++)
            {
                // One token per character with case kept, so lowercase letters make the text
                // unparsable.
                unParsedCDC.Add(string.Format("{0}", str[i]));
            }

            // Invalid text is rendered and returned without queueing anything or rebuilding the
            // design.
            if (!IsParsable())
                return CDCtoRTFstring(unParsedCDC);

            // Queueing in text order with the token's own index keeps the queue positions aligned
            // with the element order in the text.
            for (int i = 0; i < unParsedCDC.Count; i++)
            {
                if (parsableComponents.Contains(unParsedCDC[i].Last().ToString()))
                    QueueElement(i, unParsedCDC[i].Last());
            }

            FillCircuitDesign(unParsedCDC);
            // An empty string signals that the text was valid and the design was rebuilt.
            return string.Empty;
        }

        private string[] RemoveCharacter(int index, int offset)
        {
            //if backspace is pressed
            string[] tempStr = new string[2];

            // The only caller passes index above 0, so x is -1 and the token just left of the
            // cursor goes. For example, index 3 removes token 2.
            var x = index == 0 ? 1 : -1;
            var temp = parsableComponents.Contains(unParsedCDC[x + index].Last().ToString());

            // Must run before RemoveAt: DequeueElement counts the non-element tokens up to this
            // position in unParsedCDC to find the matching queue entry.
            if (temp)
                DequeueElement(index + x);

            if (unParsedCDC.Count > 0)
                unParsedCDC.RemoveAt(index + x);

            parsableCDC = IsParsable();

            // The offset comes back unchanged in slot 0; InsertCDC passes -1 for backspace.
            tempStr[0] = offset.ToString();

            if (parsableCDC)
            {
                FillCircuitDesign(unParsedCDC);
                // Emptied after a successful rebuild, so the next edit regenerates tokens from the
                // new design.
                unParsedCDC.Clear();
                tempStr[1] = string.Empty;
                return tempStr;
            }
            else
            {
                tempStr[1] = CDCtoRTFstring(unParsedCDC);
                return tempStr;
            }

        }

        private string[] InsertCharacter(int index, char key, int offset)
        {
            string[] str = new string[2];
            // The new token takes position index, pushing the old token there one place right.
            unParsedCDC.Insert(index, string.Format("{0}", key));

            if (parsableComponents.Contains(key.ToString()))
                QueueElement(index, key);

            parsableCDC = IsParsable();

            // InsertCDC always passes 1 here, so slot 0 is "1".
            str[0] = offset.ToString();

            if (parsableCDC)
            {
                FillCircuitDesign(unParsedCDC);
                unParsedCDC.Clear();
                str[1] = string.Empty;
                return str;
            }
            else
            {
                str[1] = CDCtoRTFstring(unParsedCDC);
                return str;
            }
        }

        private void QueueElement(int index, char keyPressed)
        {
            // When the queue is empty and the design has more than one group, the values of the
            // existing elements are captured first, so inserting a letter keeps them. The element
            // count returned through temp is discarded.
            if (circuitDesigner.CircuitDesign.Count > 1 && cdcQue.Count == 0)
            {
                int temp = 0;

                cdcQue = CreateElementQueue(circuitDesigner.CircuitDesign, ref temp);
            }

            int currIdx = index;

            // Converts a token index into a queue index by subtracting each non-element token
            // before it. For tokens R ( C L with L inserted at token 3, one "(" precedes it, so
            // the L record goes to queue position 2 after R and C.
            for (int k = 0; k < currIdx; k++)
            {
                var y = parsableComponents.Contains(unParsedCDC[k].Last().ToString());

                if (y == false)
                    index = index - 1;
            }

            // Records created here carry only a type. Characters outside the ten element letters
            // add nothing.
            switch (keyPressed)
            {
                case 'R':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.Resistance));
                    break;
                case 'C':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.Capacitance));
                    break;
                case 'L':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.Inductance));
                    break;
                case 'W':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.WarburgComponent));
                    break;
                case 'Q':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.ConstantPhaseElement));
                    break;
                case 'T':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.WarburgOpen));
                    break;
                case 'O':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.WarburgShort));
                    break;
                case 'G':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.Gerischer));
                    break;
                case 'N':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.BisquertShort));
                    break;
                case 'M':
                    cdcQue.Insert(index, new CDCQueItem(ElementTypes.BisquertOpen));
                    break;
            }
        }

        private void DequeueElement(int index)
        {
            // Same lazy capture as QueueElement, so removal works against a queue that matches the
            // design.
            if (circuitDesigner.CircuitDesign.Count > 1 && cdcQue.Count == 0)
            {
                int temp = 0;

                cdcQue = CreateElementQueue(circuitDesigner.CircuitDesign, ref temp);
            }

            int curr = index;

            // The scan includes index itself. Callers dequeue only element tokens, so that token
            // never counts, and Math.Max keeps the result at zero or above. For tokens ( R C ),
            // removing C at 2 subtracts one for "(" and removes queue entry 1.
            for (int k = 0; k <= curr; k++)
            {
                var y = parsableComponents.Contains(unParsedCDC[k].Last().ToString());

                if (y == false)
                    index = Math.Max(index - 1, 0);
            }

            // Throws if no queue entry exists at that position, so the queue must be as long as
            // the number of element tokens.
            cdcQue.RemoveAt(index);
        }

        //This fills the circuit design
        private void FillCircuitDesign(List<string> cs)
        {
            // With no tokens, the circuit is cleared and nothing is rebuilt or restored.
            if (cs.Count == 0)
                circuitDesigner.ClearCircuit();
            else
            {
                int index = 0;

                // The values must be captured before ClearCircuit below wipes the design. Here
                // index first counts elements, then is reset to 0 to serve as the read cursor for
                // RestoreElementValues.
                if (cdcQue.Count == 0)
                {
                    cdcQue = CreateElementQueue(circuitDesigner.CircuitDesign, ref index);
                    index = 0;
                }

                circuitDesigner.ClearCircuit();
                // A null group with branch 0 builds the top-level series.
                BuildCircuit(null, 0, cs);

                // Walks the new design in the same depth-first order that produced the queue, so
                // positions line up.
                RestoreElementValues(circuitDesigner.CircuitDesign, ref index);

                // Emptied so the next edit captures values from the rebuilt design.
                cdcQue.Clear();
            }
        }

        /// <summary>
        /// Each element consumes one queue record by position, without comparing types, and the
        /// cursor advances even for a record marked new, which keeps later elements aligned. Groups
        /// that are neither elements nor parallel consume nothing. The queue must hold at least as
        /// many records as there are elements, or the indexer throws.
        /// </summary>
        private void RestoreElementValues(List<ISubGroup> groups, ref int queueIndex)
        {
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].GroupType == GroupTypes.ElementGroup)
                {
                    switch (groups[i].Elements[0].ElementType)
                    {
                        case ElementTypes.Resistance:
                            if (cdcQue[queueIndex].NewElement == false)
                            {
                                groups[i].ElementValue = cdcQue[queueIndex].Value;
                            }
                            queueIndex = 1 + queueIndex;
                            break;
                        case ElementTypes.Capacitance:
                            if (cdcQue[queueIndex].NewElement == false)
                            {
                                groups[i].ElementValue = cdcQue[queueIndex].Value;
                            }
                            queueIndex = 1 + queueIndex;
                            break;
                        case ElementTypes.Inductance:
                            if (cdcQue[queueIndex].NewElement == false)
                            {
                                groups[i].ElementValue = cdcQue[queueIndex].Value;
                            }
                            queueIndex = 1 + queueIndex;
                            break;
                        case ElementTypes.WarburgComponent:
                            if (cdcQue[queueIndex].NewElement == false)
                            {
                                groups[i].ElementValue = cdcQue[queueIndex].Value;
                            }
                            queueIndex = 1 + queueIndex;
                            break;
                        case ElementTypes.ConstantPhaseElement:
                            // A constant phase element copies two values; Gerischer also copies
                            // two, the Warburg open and short types copy three, and both Bisquert
                            // types copy five.
                            if (cdcQue[queueIndex].NewElement == false)
                            {
                                groups[i].ElementValue = cdcQue[queueIndex].Value;
                                groups[i].ElementValue2 = cdcQue[queueIndex].Value2;
                            }
                            queueIndex = 1 + queueIndex;
                            break;
                        case ElementTypes.WarburgOpen:
                            if (cdcQue[queueIndex].NewElement == false)
                            {
                                groups[i].ElementValue = cdcQue[queueIndex].Value;
                                groups[i].ElementValue2 = cdcQue[queueIndex].Value2;
                                groups[i].ElementValue3 = cdcQue[queueIndex].Value3;
                            }
                            queueIndex = 1 + queueIndex;
                            break;
                        case ElementTypes.WarburgShort:
                            if (cdcQue[queueIndex].NewElement == false)
                            {
                                groups[i].ElementValue = cdcQue[queueIndex].Value;
                                groups[i].ElementValue2 = cdcQue[queueIndex].Value2;
                                groups[i].ElementValue3 = cdcQue[queueIndex].Value3;
                            }
                            queueIndex = 1 + queueIndex;
                            break;
                        case ElementTypes.Gerischer:
                            if (cdcQue[queueIndex].NewElement == false)
                            {
                                groups[i].ElementValue = cdcQue[queueIndex].Value;
                                groups[i].ElementValue2 = cdcQue[queueIndex].Value2;
                            }
                            queueIndex = 1 + queueIndex;
                            break;
                        case ElementTypes.BisquertShort:
                        case ElementTypes.BisquertOpen:
                            if (cdcQue[queueIndex].NewElement == false)
                            {
                                groups[i].ElementValue = cdcQue[queueIndex].Value;
                                groups[i].ElementValue2 = cdcQue[queueIndex].Value2;
                                groups[i].ElementValue3 = cdcQue[queueIndex].Value3;
                                groups[i].ElementValue4 = cdcQue[queueIndex].Value4;
                                groups[i].ElementValue5 = cdcQue[queueIndex].Value5;
                            }
                            queueIndex = 1 + queueIndex;
                            break;
                    }
                }
                else if (groups[i].GroupType == GroupTypes.ParallelGroup)
                {
                    // Branches are visited in order, each continuing the shared cursor through the
                    // ref parameter.
                    foreach (var p in groups[i].ParallelSeries)
                    {
                        RestoreElementValues(p, ref queueIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the traversal of RestoreElementValues, so record positions match element
        /// positions. Through the ref parameter, count grows by one per element across the whole
        /// recursion.
        /// </summary>
        private List<CDCQueItem> CreateElementQueue(List<ISubGroup> groups, ref int count)
        {
            List<CDCQueItem> temp = new List<CDCQueItem>();
            CDCQueItem q;
            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i].GroupType == GroupTypes.ElementGroup)
                {
                    switch (groups[i].Elements[0].ElementType)
                    {
                        case ElementTypes.Resistance:
                            q = new CDCQueItem(ElementTypes.Resistance, groups[i].ElementValue);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                        case ElementTypes.Capacitance:
                            q = new CDCQueItem(ElementTypes.Capacitance, groups[i].ElementValue);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                        case ElementTypes.Inductance:
                            q = new CDCQueItem(ElementTypes.Inductance, groups[i].ElementValue);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                        case ElementTypes.WarburgComponent:
                            q = new CDCQueItem(ElementTypes.WarburgComponent, groups[i].ElementValue);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                        case ElementTypes.ConstantPhaseElement:
                            q = new CDCQueItem(ElementTypes.ConstantPhaseElement, groups[i].ElementValue, groups[i].ElementValue2);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                        case ElementTypes.WarburgShort:
                            q = new CDCQueItem(ElementTypes.WarburgShort, groups[i].ElementValue, groups[i].ElementValue2, groups[i].ElementValue3);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                        case ElementTypes.WarburgOpen:
                            // RestoreElementValues reads only a record's position and values,
                            // never the stored type.
                            q = new CDCQueItem(ElementTypes.WarburgShort, groups[i].ElementValue, groups[i].ElementValue2, groups[i].ElementValue3);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                        case ElementTypes.Gerischer:
                            q = new CDCQueItem(ElementTypes.Gerischer, groups[i].ElementValue, groups[i].ElementValue2);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                        case ElementTypes.BisquertShort:
                            q = new CDCQueItem(ElementTypes.BisquertOpen, groups[i].ElementValue, groups[i].ElementValue2, groups[i].ElementValue3, groups[i].ElementValue4, groups[i].ElementValue5);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                        case ElementTypes.BisquertOpen:
                            q = new CDCQueItem(ElementTypes.BisquertOpen, groups[i].ElementValue, groups[i].ElementValue2, groups[i].ElementValue3, groups[i].ElementValue4, groups[i].ElementValue5);
                            temp.Add(q);
                            count = 1 + count;
                            break;
                    }
                }
                else if (groups[i].GroupType == GroupTypes.ParallelGroup)
                {
                    foreach (var x in groups[i].ParallelSeries)
                        temp.AddRange(CreateElementQueue(x, ref count));
                }
            }

            return temp;
        }

        /// <summary>
        /// Adds the elements for the tokens cs into the given group and branch index. A bracket
        /// span with several branches becomes a new parallel group, whose branches are built by
        /// recursion once this level is done. For example, for "R(RC)", R is added, "(RC)" splits
        /// into [R] and [C], one parallel group is added, and then each branch is built with a
        /// single element.
        /// </summary>
        private void BuildCircuit(ISubGroup group, int index, List<string> cs)
        {
            int idx = 0;
            int x = 0;
            List<ISubGroup> groupToAddTo = new List<ISubGroup>();
            // Positions of closers whose opener was unwrapped, so that the closer is stepped over
            // when reached.
            List<int> closedBrackets = new List<int>();
            // Branch token lists for each parallel group created at this level, at the same index
            // as its group in groupToAddTo.
            List<List<List<string>>> parallelSeries = new List<List<List<string>>>();

            while (idx < cs.Count)
            {
                if (closedBrackets.Contains(idx) == false)
                {
                    switch (cs[idx].Last())
                    {
                        case 'R':
                            circuitDesigner.CDCAddSeries(ElementTypes.Resistance, group, index);
                            idx++;
                            break;
                        case 'C':
                            circuitDesigner.CDCAddSeries(ElementTypes.Capacitance, group, index);
                            idx++;
                            break;
                        case 'L':
                            circuitDesigner.CDCAddSeries(ElementTypes.Inductance, group, index);
                            idx++;
                            break;
                        case 'W':
                            circuitDesigner.CDCAddSeries(ElementTypes.WarburgComponent, group, index);
                            idx++;
                            break;
                        case 'Q':
                            circuitDesigner.CDCAddSeries(ElementTypes.ConstantPhaseElement, group, index);
                            idx++;
                            break;
                        case 'O':
                            circuitDesigner.CDCAddSeries(ElementTypes.WarburgShort, group, index);
                            idx++;
                            break;
                        case 'T':
                            circuitDesigner.CDCAddSeries(ElementTypes.WarburgOpen, group, index);
                            idx++;
                            break;
                        case 'G':
                            circuitDesigner.CDCAddSeries(ElementTypes.Gerischer, group, index);
                            idx++;
                            break;
                        case 'N':
                            circuitDesigner.CDCAddSeries(ElementTypes.BisquertShort, group, index);
                            idx++;
                            break;
                        case 'M':
                            circuitDesigner.CDCAddSeries(ElementTypes.BisquertOpen, group, index);
                            idx++;
                            break;
                        case '(':
                            {
                                x = idx;
                                // The caller has already passed IsParsable, so a matching closer
                                // is expected here.
                                idx = FindClosingBracket(idx, cs);

                                //Parallel Group
                                if ((idx - x) == 2)
                                {
                                    closedBrackets.Add(idx);
                                    idx = x;
                                }
                                //Series Group
                                else if ((idx - x) > 2)
                                {
                                    // A span with more than one token is split into branches.
                                    List<List<string>> tempStr = SplitSeries(x, idx, cs);

                                    //Parallel Element
                                    if (tempStr.Count == 1)
                                    {
                                        closedBrackets.Add(idx);
                                        idx = x;
                                    }
                                    //Series
                                    if (tempStr.Count > 1)
                                    {
                                        // The group is added now so it takes its place in the
                                        // series among its siblings. The scan then continues past
                                        // the closer, and the branches are filled after the loop.
                                        groupToAddTo.Add(circuitDesigner.CDCAddParallelGroup(group, index));
                                        parallelSeries.Add(tempStr);
                                    }
                                }
                                idx++;
                                break;
                            }
                        // At this level, square brackets only mark where a series run starts and
                        // ends, so they are skipped.
                        case '[':
                        case ']':
                            idx++;
                            break;
                    }
                }
                else
                {
                    idx++;
                }
            }

            if (groupToAddTo.Count > 0)
            {
                for (int i = 0; i < groupToAddTo.Count; i++)
                {
                    // Branch j of the group is built from its own token list by recursion.
                    for (int j = 0; j < parallelSeries[i].Count; j++)
                    {
                        BuildCircuit(groupToAddTo[i], j, parallelSeries[i][j]);
                    }
                }
            }
        }

        internal string InsertSymbols(int index, List<char> keyPressed)
        {
            int temp = 0;

            // Tokens and values are always regenerated from the design, discarding any invalid
            // text in progress.
            unParsedCDC = ParseCircuit(circuitDesigner.CircuitDesign);
            cdcQue = CreateElementQueue(circuitDesigner.CircuitDesign, ref temp);

            for (int i = 0; i < keyPressed.Count; i++)
            {
                // The symbols go in consecutively from index, and any character is accepted; one
                // that is not a code symbol makes the text unparsable.
                unParsedCDC.Insert(index + i, $"{keyPressed[i]}");
                if (parsableComponents.Contains(keyPressed[i].ToString()))
                    QueueElement(index, keyPressed[i]);
            }

            // Returns an empty string when the text is valid and the design was rebuilt, otherwise
            // the text rendered as RTF.
            bool b = IsParsable();

            if (b)
            {
                FillCircuitDesign(unParsedCDC);
                unParsedCDC.Clear();
                return string.Empty;
            }
            else
            {
                return CDCtoRTFstring(unParsedCDC);
            }
        }

        /// <summary>
        /// Uses two parallel stacks: bracket1 holds the closer each open bracket expects, and
        /// bracket2 the other kind of closer, which would be a mismatch for the innermost open
        /// bracket. For "([R)]", the ')' at position 3 is the mismatch for the open '[', so the
        /// result is -1; for "(R[C])" it is 5. A token at idx that has no '(' is treated as '['.
        /// </summary>
        private int FindClosingBracket(int idx, List<string> cs)
        {
            List<char> bracket1 = new List<char>()
            {
                cs[idx].Contains("(") ? ')' : ']'
            };

            List<char> bracket2 = new List<char>()
            {
                cs[idx].Contains("(") ? ']' : ')'
            };

            for (int i = (idx + 1); i < cs.Count; i++)
            {
                if (cs[i].Contains("(") || cs[i].Contains("["))
                {
                    bracket1.Add(cs[i].Contains("(") ? ')' : ']');
                    bracket2.Add(cs[i].Contains("(") ? ']' : ')');
                }
                else if (cs[i].Contains(bracket2.Last()))
                {
                    // A closer of the wrong kind for the innermost open bracket means the nesting
                    // is broken.
                    return -1;
                }
                else if (cs[i].Contains(bracket1.Last()))
                {
                    if (bracket1.Count == 1)
                    {
                        return i;
                    }
                    else
                    {
                        bracket1.RemoveAt(bracket1.Count - 1);
                        bracket2.RemoveAt(bracket2.Count - 1);
                    }
                }
            }

            // The end of the list was reached with brackets still open.
            return -1;
        }

        internal string RemoveUnparsedRange(int index, int length)
        {
            int t = 0;

            // Tokens and values are regenerated only when empty, so a range can be removed from
            // invalid text that is still being edited.
            unParsedCDC = unParsedCDC.Count == 0 ? ParseCircuit(circuitDesigner.CircuitDesign) : unParsedCDC;
            cdcQue = cdcQue.Count == 0 ? CreateElementQueue(circuitDesigner.CircuitDesign, ref t) : cdcQue;

            int x = 0;

            // Goes from the last token of the range back to the first, while the tokens still
            // stand, so each DequeueElement counts against the unchanged list and higher queue
            // positions go first. For tokens R ( C L ) with index 2 and length 2, L takes queue
            // entry 2 and C takes entry 1, leaving R ( ). That text is valid, and its empty
            // parentheses add nothing when rebuilt.
            for (int k = index + length - 1; k >= index; k--)
            {
                var y = parsableComponents.Contains(unParsedCDC[k].Last().ToString());

                if (y)
                    DequeueElement(k);

                x++;
            }
            unParsedCDC.RemoveRange(index, length);

            bool b = IsParsable();

            if (b)
            {
                FillCircuitDesign(unParsedCDC);
                unParsedCDC.Clear();
                return string.Empty;
            }
            else
            {
                return CDCtoRTFstring(unParsedCDC);
            }
        }

        /// <summary>
        /// Splits the tokens strictly between start and end into parallel branches. A plain token
        /// is a branch on its own, and a bracketed run becomes one branch. For example, "(R[CL])"
        /// gives [R] and [ [ C L ] ].
        /// </summary>
        private List<List<string>> SplitSeries(int start, int end, List<string> cs)
        {
            List<string> circuitString = new List<string>();

            for (int i = start + 1; i < end; i++)
            {
                circuitString.Add(cs[i]);
            }

            List<List<string>> parseString = new List<List<string>>();

            for (int i = 0; i < circuitString.Count; i++)
            {
                List<string> tempStr = new List<string>();

                if (circuitString[i].Contains("(") == true || circuitString[i].Contains("[") == true)
                {
                    List<string> str = GetBracketContent(i, circuitString);

                    if (str.Count > 1) //found a bracket containing multiple items
                    {
                        tempStr.AddRange(str);
                        // Moves i onto the closer, so the loop increment continues after the
                        // bracketed run.
                        i += tempStr.Count - 1;
                    }
                    else if (str.Count == 1)
                    {
                        tempStr.AddRange(str);
                        // i was on the opener; +2 lands on the closer, and the loop increment
                        // steps past it.
                        i += 2; //move the index beryond closing the bracket
                    }
                    else //The string did not form a set of brackets
                    {
                        // Empty or unmatched brackets still add an empty branch here.
                        i++;
                    }
                }
                else
                {
                    tempStr.Add(circuitString[i]);
                }
                parseString.Add(tempStr);
            }

            return parseString;
        }

        /// <summary>
        /// Returns the single inner token for a one-token span, or the whole span including both
        /// brackets for a longer one. Empty brackets or a missing closer give an empty list.
        /// </summary>
        private List<string> GetBracketContent(int index, List<string> cs)
        {
            List<string> str = new List<string>();

            int temp = index;
            index = FindClosingBracket(index, cs);

            if (index - temp == 2)
            {
                str.Add(cs[index - 1]);
            }
            else if ((index - temp) > 2)
            {
                for (int i = temp; i < index + 1; i++)
                    str.Add(cs[i]);
            }

            return str;
        }

        /// <summary>
        /// Every token's last character must be a known symbol, compared case-sensitively, so
        /// lowercase letters do not pass. Every opener needs a correctly nested closer, and the
        /// counts of both bracket kinds must balance. An empty token list is parsable.
        /// </summary>
        private bool IsParsable()
        {
            int curBracket = 0, closedBracket = 0, curSqrBracket = 0, closedSqrBracket = 0;

            for (int i = 0; i < unParsedCDC.Count; i++)
            {
                bool b = true;

                // Each symbol is one character, so an IndexOf result of 0 on the one-character
                // string k means k equals that symbol.
                for (int j = 0; j < parsableCharacters.Count(); j++)
                {
                    var k = unParsedCDC[i].Last().ToString();
                    if (k.IndexOf(parsableCharacters[j], 0, StringComparison.Ordinal) == 0)
                    {
                        b = false;
                        break;
                    }
                }

                if (b)
                    return false;

                // Only openers are checked here. A stray closer, as in "R)", passes this loop and
                // is caught by the count comparison at the end.
                if (unParsedCDC[i].Contains("(") || unParsedCDC[i].Contains("["))
                {
                    int e = FindClosingBracket(i, unParsedCDC);
                    if (e == -1)
                    {
                        return false;
                    }
                }

                if (unParsedCDC[i].Contains("("))
                {
                    curBracket += 1;
                }

                if (unParsedCDC[i].Contains(")"))
                {
                    closedBracket += 1;
                }

                if (unParsedCDC[i].Contains("["))
                {
                    curSqrBracket += 1;
                }

                if (unParsedCDC[i].Contains("]"))
                {
                    closedSqrBracket += 1;
                }
            }

            // Balanced counts alone would also pass "[R)(]" if openers were not checked above;
            // together the two checks require matching kinds and nesting.
            if (curBracket == closedBracket && curSqrBracket == closedSqrBracket)
                return true;
            else
                return false;
        }
    }
}
