using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Configuration;
using Parser.Parsers.Base;

namespace Parser.Parsers.YouTubeParser
{
    public class VevoDecryptionUtils
    {
        private static readonly object s_VevoJsLock = new object();
        private static readonly Dictionary<string, string[]> s_VevoJsFunctions = new Dictionary<string, string[]>();

        private static string[] LoadOriginalVevoJs(string htmlText, ParserBase parser)
        {
            const string pattern = "\"assets\":.+?\"js\":\\s*\"([^\"]+)\"";
            Match myMatch = Regex.Match(htmlText, pattern);
            if (!myMatch.Success)
            {
                myMatch = Regex.Match(htmlText, "\"jsUrl\":\\s*\"([^\"]+)\"");
            }

            string jsUrl = myMatch.Groups[myMatch.Groups.Count - 1].Value.Replace("\\/", "/");
            string urlIndex;

            
            if (jsUrl.StartsWith("//"))
            {
                urlIndex = "https:" + jsUrl;
            }
            else
            {
                urlIndex = "https://www.youtube.com" + jsUrl;
            }

            lock (s_VevoJsLock)
            {
                if (!s_VevoJsFunctions.ContainsKey(urlIndex))
                {

                    //See if there is a cached response
                    string fileName = "";
                    if (ParserBase.Online)
                    {
                        fileName = "vevo/" + GlobalConfiguration.MD5(urlIndex);
                    }
                    if (ParserBase.Online && File.Exists(fileName))
                    {
                        //read it
                        StreamReader reader = File.OpenText(fileName);
                        string cachedFile = reader.ReadToEnd();
                        reader.Close();

                        s_VevoJsFunctions.Add(urlIndex, cachedFile.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries));
                    }
                    else
                    {

                        var request = (HttpWebRequest)WebRequest.Create(urlIndex);

                        if (!Utils.IsNewerVersion(ConfigurationManager.Instance.Version, GlobalConfiguration.Instance.Fallback))
                        {
                            String urlResponse;
                            try
                            {
                                urlResponse = parser.GetResponse(request);
                            }
                            catch (WebException)
                            {
                                return null;
                            }

                            myMatch = Regex.Match(urlResponse, "\\.set\\(\"signature\",([a-zA-Z|$]{2})\\(");
                            string functionName = myMatch.Groups[myMatch.Groups.Count - 1].Value;

                            if (functionName == "")
                            {
                                myMatch = Regex.Match(urlResponse, "signature=([a-zA-Z|$]{2})[^\\[]");
                                functionName = myMatch.Groups[myMatch.Groups.Count - 1].Value;
                            }

                            if (functionName == "")
                            {
                                myMatch = Regex.Match(urlResponse, "\"signature\",(?<funcName>[a-zA-Z0-9$\\.]{2})\\(");
                                if (myMatch.Success)
                                {
                                    functionName = myMatch.Groups[myMatch.Groups.Count - 1].Value;
                                }
                            }

                            if (functionName == "")
                            {
                                //Gonna try to find it ourselves
                                MatchCollection matchedOtherCode = Regex.Matches(urlResponse, "[^a-zA-Z0-9](?<funcName>[a-zA-Z0-9\\$]+)=function\\(a\\)\\{(?<functionBody>[^\\}]*return a\\.join\\(\"\"\\))\\}");
                                foreach (Match candidate in matchedOtherCode)
                                {
                                    if (!candidate.Groups["functionBody"].Value.Contains("push") && Regex.Match(candidate.Groups["functionBody"].Value, ".*\\d.*").Success)
                                    {
                                        //Found it
                                        functionName = candidate.Groups["funcName"].Value;
                                        break;
                                    }
                                }
                            }

                            string[] parts = urlResponse.Split(new[] { "function " + functionName + "(" }, StringSplitOptions.RemoveEmptyEntries);
                            string code = null;
                            if (parts.Length == 1)
                            {
                                //Some time there is no word "funcation"
                                functionName = functionName.Replace("$", "\\$");
                                const string myPattern = "[^A-Za-z]" + "{0}" + "=function\\([^\\{{]*" + "\\{{(?<lines>[^\\}}]*\\.join[^\\}}]*)\\}}";
                                string patternFull = string.Format(myPattern, functionName);
                                myMatch = Regex.Match(urlResponse, patternFull);
                                code = myMatch.Groups["lines"].Value;
                            }
                            else
                            {

                                parts = parts[1].Split('{');
                                if (parts.Length > 1)
                                {
                                    code = parts[1].Split('}')[0];
                                }
                            }


                            if (code != null)
                            {
                                string[] lines = code.Split(';');
                                for (int i = 0; i < lines.Length; i++)
                                {
                                    lines[i] = lines[i].Trim();
                                }

                                s_VevoJsFunctions.Add(urlIndex, lines);

                                fixupVevoJs(s_VevoJsFunctions[urlIndex], urlResponse);

                            }

                            //Cached it if it as not cached and we are online
                            if (ParserBase.Online && !File.Exists(fileName) && s_VevoJsFunctions.ContainsKey(urlIndex))
                            {
                                StreamWriter cacheFile = new StreamWriter(fileName);
                                foreach (string line in s_VevoJsFunctions[urlIndex])
                                {
                                    cacheFile.WriteLine(line);
                                }
                                cacheFile.Close();
                            }
                        }
                        //If the code has not been added try the fallback from logic.
                        if (!s_VevoJsFunctions.ContainsKey(urlIndex))
                        {
                            request = (HttpWebRequest)WebRequest.Create("https://logic.fallback-host.example/vevo-fallback.htm");

                            String urlResponse;
                            try
                            {
                                urlResponse = parser.GetResponse(request);
                            }
                            catch (WebException)
                            {
                                return null;
                            }
                            s_VevoJsFunctions.Add(urlIndex, urlResponse.Split(new [] { ";" }, StringSplitOptions.RemoveEmptyEntries));
                        }
                    }
                }
                lastFunctions = s_VevoJsFunctions[urlIndex];
                return s_VevoJsFunctions[urlIndex];
            }
        }





        private static void fixupVevoJs(string[] lines, string urlText)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                if (lines[i].Contains("split") || lines[i].Contains("join")) continue;
                string[] assignmentParts = lines[i].Split('=');
                string[] callParts = assignmentParts[assignmentParts.Length - 1].Split('(');

                //We should now have the method call in callParts[0] and parameter in callParts[1]. 
                if (callParts.Length > 1)
                {
                    string functionCall = "";
                    Match match;
                    //Get the function filter

                    match = Regex.Match(callParts[0], "\\[(?<funcName>\"[^\"]*\")\\]");
                    if (match.Success)
                    {

                        functionCall = match.Groups["funcName"].Value;
                    }
                    else
                    {
                        functionCall = callParts[0].Split('.').Last();
                    }

                    string[] funcParts = urlText.Split(new[] { functionCall + ":function" }, StringSplitOptions.RemoveEmptyEntries);
                    if (funcParts.Length < 2)
                    {
                        funcParts = urlText.Split(new[] { "function " + functionCall + "(" }, StringSplitOptions.RemoveEmptyEntries);
                    }

                    if (funcParts.Length > 1)
                    {
                        List<string> functions = new List<string>();
                        for (int j = 1; j < funcParts.Length; j++)
                        {
                            if (funcParts[j - 1].Length > 0 && !Char.IsLetter(funcParts[j - 1].Last()))
                            {
                                //Ecma script requires preceding tocken be one of: ) . && || ( ,
                                functions.Add(getAllUpToClosingBrace(funcParts[j], "{", "}"));
                            }
                        }

                        string foundFunc = getRightMethodName(functions);

                        lines[i] = setVevoMethodToFunc(foundFunc, callParts[1], lines[i]);
                    }
                }
            }
        }

        private static string getAllUpToClosingBrace(string source, string open, string close)
        {
            int depth = 0;
            for (int i = source.IndexOf(open); i >= 0 && i < source.Length; i++)
            {
                if (string.CompareOrdinal(source, i, open, 0, open.Length) == 0)
                {
                    depth++;
                }
                else if (string.CompareOrdinal(source, i, close, 0, close.Length) == 0 && --depth == 0)
                {
                    return source.Substring(0, i + close.Length);
                }
            }
            return source;
        }

        private static string getRightMethodName(List<string> orgFunctionList)
        {
            //First see if any of the found ones are valid by themselves
            foreach (string item in orgFunctionList)
            {
                if (item.Contains("function") || item.ToLower().Contains("error")) continue;
                return item;
            }

            return orgFunctionList.Count > 0 ? orgFunctionList[0] : "";
        }


        private static string setVevoMethodToFunc(string foundFunc, string funcVal, string vevoLineString)
        {
            if (foundFunc.Contains("reverse"))
            {
                return "reverse";
            }
            if (foundFunc.Contains("slice") || foundFunc.Contains("splice"))
            {
                return "slice(" + getInbetweenChar(funcVal, ",", ")") + ")";
            }
            return vevoLineString;
        }

        private static string getInbetweenChar(string source, string characterBefore, string characterAfter)
        {
            string[] tempParts = source.Split(new[] { characterBefore }, StringSplitOptions.RemoveEmptyEntries);

            //We should now have (of the string |a|,|b) in item 0 a in 1 and b in 2
            if (tempParts.Length > 1)
            {
                return tempParts[1].Split(new[] { characterAfter }, StringSplitOptions.None)[0];
            }

            return null;
        }


        private static string[] lastFunctions;

        public static string[] last()
        {
            return lastFunctions;
        }

        public static string decryptVevo(string signature, string pageContent, ParserBase parser)
        {
            char[] signatureArray = signature.ToCharArray();
            string[] urlToVevoCode = LoadOriginalVevoJs(pageContent, parser);
            if (urlToVevoCode == null)
            {
                return null;
            }

            //First we need to find the polymorphic dictionary
            Dictionary<char, char> lookups = new Dictionary<char, char>();
            foreach (string currentLine in urlToVevoCode)
            {
                if (currentLine.Contains("split") || currentLine.Contains("return")) continue;

                if (currentLine.Contains("reverse"))
                {
                    Array.Reverse(signatureArray);
                }
                else if (currentLine.Contains("slice"))
                {
                    int sliceVal = int.Parse(currentLine.Split('(')[1].Split(')')[0].Split(',')[0]);
                    char[] newArray = new char[signatureArray.Length - sliceVal];
                    Array.Copy(signatureArray, sliceVal, newArray, 0, signatureArray.Length - sliceVal);
                    signatureArray = newArray;
                }
                else if (currentLine.StartsWith("var "))
                {
                    //Lookup table
                    char name = currentLine[4];
                    string indexStr = currentLine.Split('=')[1].Split('[')[1].Split(']')[0];
                    lookups.Add(name, signatureArray[int.Parse(indexStr)]);
                }
                else if (currentLine.StartsWith("a["))
                {
                    int lhsIndex = int.Parse(currentLine.Split('[')[1].Split(']')[0]);
                    string rhs = currentLine.Split('=')[1];
                    if (rhs.Contains('['))
                    {
                        rhs = rhs.Split('[')[1].Split(']')[0];
                        int rhsInt = int.Parse(rhs.Split('%')[0]);
                        signatureArray[lhsIndex] = signatureArray[rhsInt % signatureArray.Length];
                    }
                    else
                    {
                        signatureArray[lhsIndex] = lookups[rhs[0]];
                    }
                }
                else
                {
                    int swapIndex = int.Parse(currentLine.Split(',')[1].Split(')')[0]);
                    char temp = signatureArray[0];
                    signatureArray[0] = signatureArray[swapIndex % signatureArray.Length];
                    signatureArray[swapIndex % signatureArray.Length] = temp;
                }
            }

            return new string(signatureArray);
        }


    }
}
