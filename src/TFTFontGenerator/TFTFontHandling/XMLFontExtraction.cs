using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TFTFontGenerator.TFTFontHandling
{
    /// <summary>
    /// Reads each XP's visualization XML, moves old font references to the new font file, and
    /// gathers the sorted, unique characters at or above 0x3000 into the caller's list.
    /// </summary>
    class XMLFontExtraction
    {
        private static string sXMLFilePrefix = @"Pal1131_XP";
        private static string sXMLFileSuffix = @"-visualization.xml";

        /// <summary>
        /// These are substring replacements, so a path such as fonts\lp-chinese.bin becomes
        /// fonts\lp-tft-cjk.bin.
        /// </summary>
        private static string sOldLPFileName = @"lp-chinese.bin";
        private static string sNewLPFileName = @"lp-tft-cjk.bin";

        /// <summary>
        /// Every occurrence inside a leaf attribute value is replaced, even when the font name is
        /// only part of a longer value.
        /// </summary>
        private static string sOldFontName = @"SimSun";
        private static string sNewFontName = @"cjk";

        /// <summary>
        /// Function to extract the text strings from the XML files for the corporate Solranex package. 
        /// </summary>
        public int fnExtractXMLStrings(string sPraxisFolderLoc, ref LinkedList<int> llXPNumbers, ref LinkedList<char> llCharList)
        {
            // Confirm that the List is not empty
            if (llXPNumbers == null || llXPNumbers.Count < 1)
            {
                // A return of 0 means no file was read and llCharList was left untouched.
                Console.WriteLine("No list of XPs from which to search an XML for.");
                return (0);
            }
            // End List Null/Size Check

            // Confirm that the Setup Directory exists on the HDD
            if (!Directory.Exists(sPraxisFolderLoc + @"\XP"))
            {
                Console.WriteLine("Setup directory could not be found.");
                return (0);
            }
            LinkedList<string> llTextStrings = new LinkedList<string>();
            // Loop through the list of XPs to extract the XML File corresponding with each.
            foreach (int iXPNumber in llXPNumbers)
            {
                // For XP 3 this gives <folder>XP\XP3\Pal1131_XP3-visualization.xml.
                string sIndXPFolder = sPraxisFolderLoc + @"XP\" + String.Format("XP{0}", iXPNumber);
                string sIndXPXMLFile = sIndXPFolder + @"\" + sXMLFilePrefix + String.Format("{0}", iXPNumber) + sXMLFileSuffix;
                if (!File.Exists(sIndXPXMLFile))
                {
                    // File Not Found, Move on to the next XP Number
                    Console.WriteLine("XML file for XP{0} could not be found.", iXPNumber);
                    continue;
                }
                // File Found, attempt to retrieve the text strings. 
                fnReadXMLNodes(sIndXPXMLFile, ref llTextStrings);
            } // Loop to read each XML/XP File's strings
            // A return of 1 only means the folder existed; it does not mean any XML file was
            // found.
            if (llTextStrings.Count >= 1)
            {
                fnParseAndCleanList(ref llTextStrings, ref llCharList);
            }
            return (1);
        }

        /// <summary>
        /// Function to read the information in the XML File and extract the text strings. 
        /// </summary>
        private void fnReadXMLNodes(string sXMLFilePath, ref LinkedList<string> llTextStrings)
        {
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs or entities named in the file are not fetched while
            // loading.
            xDoc.XmlResolver = null;
            try
            {
                // Load the XML File into memory. 
                xDoc.Load(sXMLFilePath);
            }
            catch
            {
                Console.WriteLine("Error: Could not access XML file.");
                return;
            }
            string sFontFilePath = "";
            try
            {
                // If the root has no FontFilePath attribute, the catch leaves the path empty, so
                // no migration happens and the tree is only read.
                sFontFilePath = xDoc.DocumentElement.Attributes["FontFilePath"].Value;
            }
            catch { }

            // Checks to see transition should be made for attributes
            if (sFontFilePath.Contains(sOldLPFileName))
            {
                // LP File needs to be renamed and XML must be saved with changes
                sFontFilePath = sFontFilePath.Replace(sOldLPFileName, sNewLPFileName);
                xDoc.DocumentElement.Attributes["FontFilePath"].Value = sFontFilePath;

                // The decision is made per file. Font names in attributes are only rewritten when
                // the root's font file path was migrated.
                fnAddNodeTextAndModify(xDoc.DocumentElement, ref llTextStrings);
            }
            else
            {
                // Function recursively extracts all text from each node in XML File
                fnAddNodeText(xDoc.DocumentElement, ref llTextStrings);
            }

            // Every file that loads is written back, whether or not anything in it changed.
            xDoc.Save(sXMLFilePath);
            return;
        }

        /// <summary>
        /// Recursive Function to add each node's and attribute's text strings to the LinkedList
        /// </summary>
        private void fnAddNodeText(XmlNode xNode, ref LinkedList<string> llTextStrings)
        {
            // Only the attributes of childless elements are collected. Text nodes have no
            // attribute collection, so element text content never reaches the list.
            if (!xNode.HasChildNodes && xNode.Attributes != null)
            {
                // If it node has no children, then the node contains text. 
                // Add any attributes that exist for the node to the string list. 
                for (int i = 0; i < xNode.Attributes.Count; i++)
                {
                    llTextStrings.AddLast(xNode.Attributes[i].Value);
                } // End Loop for Attribute Size
            }
            // Recursive Loop Continues for Each Node...
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                fnAddNodeText(xNode.ChildNodes[i], ref llTextStrings);
            } // End loop for ChildNode Count
            return; // Return once the Node has no children
        }

        /// <summary>
        /// Recursive Function to add each node's and attribute's text strings to the LinkedList
        /// </summary>
        private void fnAddNodeTextAndModify(XmlNode xNode, ref LinkedList<string> llTextStrings)
        {
            if (!xNode.HasChildNodes && xNode.Attributes != null)
            {
                // If it node has no children, then the node contains text. 
                // Add any attributes that exist for the node to the string list. 
                for (int i = 0; i < xNode.Attributes.Count; i++)
                {
                    string attributeVal = xNode.Attributes[i].Value;
                    // Checks to see if this attribute should be changed to the new font name and there should be a file transition
                    if (attributeVal.Contains(sOldFontName))
                    {
                        attributeVal = attributeVal.Replace(sOldFontName, sNewFontName);
                        xNode.Attributes[i].Value = attributeVal;
                    }
                    

                    // The stored value is the one after replacement, so the new font name is
                    // collected instead of the old one.
                    llTextStrings.AddLast(attributeVal);
                } // End Loop for Attribute Size
            }
            // Recursive Loop Continues for Each Node...
            for (int i = 0; i < xNode.ChildNodes.Count; i++)
            {
                fnAddNodeTextAndModify(xNode.ChildNodes[i], ref llTextStrings);
            } // End loop for ChildNode Count
            return; // Return once the Node has no children
        }

        /// <summary>
        /// Function to split the array into indidvidual string characters and sort the array
        /// </summary>
        /// <param name="llOriginList">Linked List to parse and sort</param>
        private int fnParseAndCleanList(ref LinkedList<string> llOriginList, ref LinkedList<char> llParsedList)
        {
            string sTextString;
            // Assert the validity of the first string
            LinkedListNode<string> LNCurrentNode;
            try
            {
                // The caller only calls this when at least one string has been collected.
                LNCurrentNode = llOriginList.First;
            }
            catch
            {
                Console.Write("List is Empty!");
                return 0;
            }

            char[] cArrCharList;
            // Set Array of Character to parse against
            if (llParsedList.Count != 0)
            {
                // BinarySearch needs this array to be ascending, so any characters the caller
                // passes in must already be sorted.
                cArrCharList = ToArray(ref llParsedList);
            }
            else
            {
                cArrCharList = new char[0] { };
            }
            // End of Array Generation

            // Loop to iterate the strings
            char cCurChar;
            for (int i = 0; i < llOriginList.Count; i++)
            {
                sTextString = LNCurrentNode.Value;
                // Loop to parse the individual character from the string
                for (int j = 0; j < sTextString.Length; j++)
                {
                    cCurChar = sTextString[j];
                    // Only characters from 0x3000 upward are kept. ASCII, Latin and other lower
                    // ranges are dropped.
                    if ((cCurChar >= 0x3000) && (cCurChar <= 0xFFFF)
                        && (Array.BinarySearch(cArrCharList, cCurChar) < 0))
                    {
                        // After each new character the list is sorted again and the search array
                        // is rebuilt, so the list stays sorted with no duplicates. For example,
                        // adding 0x4E09 to [0x4E00, 0x4E8C] gives [0x4E00, 0x4E09, 0x4E8C].
                        llParsedList.AddFirst(cCurChar);
                        // Make sure it is sorted for future searches
                        fnLinkedListMergeSort(ref llParsedList);
                        cArrCharList = ToArray(ref llParsedList);
                    }
                }
                // End of individual characters
                LNCurrentNode = LNCurrentNode.Next;
            } // End of List Strings

            return (1);
        } // End of parse_and_clean_list 

        /// <summary>
        /// Function to sort the characters in the list
        /// </summary>
        private int fnLinkedListMergeSort(ref LinkedList<char> llListToSort)
        {
            // Recursive merge sort that writes the sorted result back into the caller's list.
            // Lists with 0 or 1 items are returned as they are.
            LinkedList<char> left, right;
            left = new LinkedList<char>();
            right = new LinkedList<char>();

            if (llListToSort.Count <= 1)
            {
                return 1;
            }
            LinkedListNode<char> LNCurrentNode;
            // Divide Portion of Mergesort
            int middle = 0;
            LNCurrentNode = llListToSort.First;
            // The left half gets Count/2 items and the right half gets the rest. For a count of 5,
            // that is 2 and 3.
            for (; middle < llListToSort.Count / 2; middle++)
            {
                // Add this node to the left list
                left.AddLast(LNCurrentNode.Value);
                LNCurrentNode = LNCurrentNode.Next;
            }
            for (; middle < llListToSort.Count; middle++)
            {
                // Add this node to the right list
                right.AddLast(LNCurrentNode.Value);
                // The cursor stays on the last node after the final copy instead of moving to
                // null.
                if (!LNCurrentNode.Equals(llListToSort.Last))
                {
                    LNCurrentNode = LNCurrentNode.Next;
                }
            }

            // Iterate on each half
            fnLinkedListMergeSort(ref left);
            fnLinkedListMergeSort(ref right);

            // Conquer Portion of Mergesort
            LinkedListNode<char> leftCur, rightCur;
            leftCur = left.First;
            rightCur = right.First;
            // The input is cleared only after both halves have been copied out of it, because the
            // merge refills the same list.
            llListToSort.Clear();
            for (int i = 0, listSize = left.Count + right.Count; i < listSize; i++)
            {
                // Once one half is used up, the remaining items are taken from the other half in
                // order.
                if (right.Count == 0)
                {
                    llListToSort.AddLast(leftCur.Value);
                    left.Remove(left.First);
                    leftCur = left.First;
                }
                else if (left.Count == 0)
                {
                    llListToSort.AddLast(rightCur.Value);
                    right.Remove(right.First);
                    rightCur = right.First;
                }
                else if (leftCur.Value < rightCur.Value)
                {
                    llListToSort.AddLast(leftCur.Value);
                    left.Remove(left.First);
                    leftCur = left.First;
                }
                else
                {
                    llListToSort.AddLast(rightCur.Value);
                    right.Remove(right.First);
                    rightCur = right.First;
                }
            }
            return 1;
        }

        /// <summary>
        /// Function to convert a Linked List into an Array
        /// </summary>
        /// <param name="llListToConvert"></param>
        /// <returns></returns>
        private char[] ToArray(ref LinkedList<char> llListToConvert)
        {
            char[] arArrayResult;
            int iListSize;
            // A null list makes Count throw, so the result is an empty array.
            try
            {
                iListSize = llListToConvert.Count;
                arArrayResult = new char[iListSize];
            }
            catch
            {
                arArrayResult = new char[0] { };
                return arArrayResult;
            }

            // Loop to transfer the contents of the list to the array
            LinkedListNode<char> LNCurrentNode = llListToConvert.First;
            for (int i = 0; i < iListSize; i++)
            {
                arArrayResult[i] = LNCurrentNode.Value;
                LNCurrentNode = LNCurrentNode.Next;
            } // End of Loop

            return arArrayResult;
        } // End of function
    }
}
