/*
 * Rates a password from 0 to 100. It adds points for length, character classes, digits or symbols
 * between letters and meeting at least four requirements. It then subtracts for letters-only or
 * digits-only input, repeated letters, runs of the same class, and alphabetic or numeric
 * sequences. CheckPasswordWithDetails rebuilds _StrengthMetrics on each call: row 0 holds the
 * clamped total and a rating text from ViewModelLocator.ResourceService, and later rows record
 * each addition and deduction. CheckPassword copies row 0 into a PasswordStrengthResult, and
 * GenerateRandomPassword delegates to System.Web.Security.Membership.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;


namespace VelreLia.AddIn.Express.VM
{

    /// <summary>
    /// Password Generator and tool
    /// </summary>
    public class PasswordGenerator : IPasswordStrengthService
    {
        /// <summary>
        /// Shared between calls: every check clears and refills it, so it reflects only the most
        /// recent password.
        /// </summary>
        List<PasswordStrengthMetric> _StrengthMetrics = new List<PasswordStrengthMetric>();

        /// <summary>
        /// Scoring a single space fills _StrengthMetrics before any real check; this already reads
        /// ViewModelLocator.ResourceService during construction.
        /// </summary>
        public PasswordGenerator()
        {
            //Constructor
            //Just to initialize the variables
            CheckPasswordWithDetails(" ");
        }

        /// <summary>
        /// Holds password strength metric info
        /// </summary>
        class PasswordStrengthMetric
        {
            /// <summary>
            /// Position of the row, counted up from 0 for the score row.
            /// </summary>
            public int Level { get; set; }
            public string Description { get; set; }
            public string Type { get; set; }
            public string Rate { get; set; }
            public int Count { get; set; }
            public int Bonus { get; set; }
        }

        /// <summary>
        /// Used to check the strength of a password.
        /// </summary>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public PasswordStrengthResult CheckPassword(string pwd)
        {
            var result = new PasswordStrengthResult();

            // Null or empty input leaves no rows, so Score and Strength keep the
            // PasswordStrengthResult defaults.
            if (string.IsNullOrEmpty(pwd))
            {
                _StrengthMetrics.Clear();
            }
            else
            {
                CheckPasswordWithDetails(pwd);
            }

            if (_StrengthMetrics.Count > 0)
            {
                // Row 0 carries the final clamped score and its rating text; the detail rows are
                // not returned.
                result.Score = _StrengthMetrics[0].Bonus;
                result.Strength = _StrengthMetrics[0].Rate;
            }

            return result;
        }

        /// <summary>
        /// Used to check the strength of a password.
        /// </summary>
        /// <param name="pwd"></param>
        private void CheckPasswordWithDetails(string pwd)
        {
            _StrengthMetrics.Clear();

            // Example "Password1": +36 for length, +16 uppercase, +4 lowercase, +4 digit, +8 for
            // four requirements, -2 for the repeated s and -12 for six consecutive lowercase
            // letters, giving 54, rated Good.
            int score = 0;
            string strRating = "";
            int iUpperCase = 0;
            int iLowerCase = 0;
            int iDigit = 0;
            int iSymbol = 0;
            // Starts at 1 and gains one per case-insensitive repeat of a letter already seen; 2 or
            // more triggers the n(n-1) deduction, so "aAb" gives 2 and -2.
            int iRepeated = 1;
            var literals = new Hashtable();
            int iMiddleDigitOrSymbols = 0;
            // Starts at 1 and grows for each digit or IsSymbol character seen after the first
            // letter.
            int iConsecutive = 1;
            // Class of the previous character: 1 upper, 2 lower, 3 digit, 0 symbol or punctuation;
            // other characters such as spaces leave it unchanged.
            int iLastCharType = 0;
            int iConsUpperCase = 0;
            int iConsLowerCase = 0;
            int iConsDigit = 0;
            int iCounter = 0;
            string sAlphaOrder = "abcdefghijklmnopqrstuvwxyz";
            string sNumberOrder = "01234567890";
            int iSeqAlpha = 0;
            int iSeqNumber = 0;
            int iSeqSymbol = 0;
            // Score row placeholder, added first so it stays at index 0; its Bonus and Rate are
            // filled in at the end.
            var metric = new PasswordStrengthMetric() {Level = iCounter++, Description = "Score", Type = "", Rate = "", Count = 0, Bonus = 0 };
            _StrengthMetrics.Add(metric);


            foreach (char c in pwd.ToCharArray())
            {
                //Check Digits
                if (char.IsDigit(c))
                {
                    iDigit++;
                    // A digit right after a digit counts as consecutive; upper and lower case
                    // follow the same pattern.
                    if (iLastCharType == 3)
                    {
                        iConsDigit++;
                    }
                    iLastCharType = 3;
                }

                //Check Uppercase letters
                if (char.IsUpper(c))
                {
                    iUpperCase++;
                    if (iLastCharType == 1)
                    {
                        iConsUpperCase++;
                    }
                    iLastCharType = 1;
                }

                //Check Lowercase letters
                if (char.IsLower(c))
                {
                    iLowerCase++;
                    if (iLastCharType == 2)
                    {
                        iConsLowerCase++;
                    }
                    iLastCharType = 2;
                }

                //Check for symbols
                if (char.IsSymbol(c) || char.IsPunctuation(c))
                {
                    iSymbol++;
                    // Symbols are never counted as consecutive, but they break a run of another
                    // class.
                    iLastCharType = 0;
                }

                //Check if its a letter (this this for checking repeated letters)
                if (char.IsLetter(c))
                {
                    // Only letters are checked for repeats, folded to lower case, so digits and
                    // symbols never add to iRepeated.
                    if (literals.Contains(char.ToLower(c)))
                    {
                        iRepeated++;
                    }
                    else
                    {
                        literals.Add(char.ToLower(c), 0);
                    }

                    if (iConsecutive > 1)
                    {
                        // Assigned, not added: it becomes the number of digits and symbols seen
                        // before this letter. Example "a1b2c": after b it is 1, after c it is 2,
                        // worth +4.
                        iMiddleDigitOrSymbols = iConsecutive - 1;
                    }
                }

                if (iUpperCase > 0 || iLowerCase > 0)
                {
                    // char.IsSymbol excludes punctuation such as ! or ., so those do not add here
                    // even though they count as symbols above.
                    if (char.IsDigit(c) || char.IsSymbol(c))
                    {
                        iConsecutive++;
                    }
                }

            } // foreach (char c

            #region sequencial statistics

            for (int s = 0; s < 23; s++)
            {
                // s runs from 0 to 22, covering "abc" through "wxy". Each triple found forward or
                // reversed counts once however often it occurs, so "abcd" finds abc and bcd for
                // -6.
                string sFwd = sAlphaOrder.Substring(s, 3);
                string sRev = string.Join("", sFwd.Reverse());
                if (pwd.ToLower().IndexOf(sFwd) != -1 || pwd.ToLower().IndexOf(sRev) != -1)
                {
                    iSeqAlpha++;
                    iSeqSymbol++;
                }
            }


            for (int s = 0; s < 8; s++)
            {
                // Covers "012" through "789" and their reverses, so "321" matches as the reverse
                // of "123".
                string sFwd = sNumberOrder.Substring(s, 3);
                string sRev = string.Join("", sFwd.Reverse());
                if (pwd.ToLower().IndexOf(sFwd) != -1 || pwd.ToLower().IndexOf(sRev) != -1)
                {
                    iSeqNumber++;
                    iSeqSymbol++;
                }
            }
            #endregion


            #region Additions

            AddDetailsRow(iCounter++, "Additions", "", "", 0, 0);

            //Process Score
            score = (pwd.Length * 4);
            AddDetailsRow(iCounter++, "Password Length", "Flat", "(n*4)", pwd.Length, pwd.Length * 4);

            if (iUpperCase > 0)
            {
                // Rewards the characters that are not uppercase: 9 characters with 1 uppercase add
                // 16.
                score = score + ((pwd.Length - iUpperCase) * 2);
                AddDetailsRow(iCounter++, "Uppercase Letters", "Cond/Incr", "+((len-n)*2)", iUpperCase, (pwd.Length - iUpperCase) * 2);
            }
            else
            {
                AddDetailsRow(iCounter++, "Uppercase Letters", "Cond/Incr", "+((len-n)*2)", iUpperCase, 0);
            }

            if (iLowerCase > 0)
            {
                score = score + ((pwd.Length - iLowerCase) * 2);
                AddDetailsRow(iCounter++, "Lowercase Letters", "Cond/Incr", "+((len-n)*2)", iLowerCase, (pwd.Length - iLowerCase) * 2);
            }
            else
            {
                AddDetailsRow(iCounter++, "Lowercase Letters", "Cond/Incr", "+((len-n)*2)", iLowerCase, 0);
            }


            score = score + (iDigit * 4);
            AddDetailsRow(iCounter++, "Numbers", "Cond", "+(n*4)", iDigit, iDigit * 4);

            score = score + (iSymbol * 6);
            AddDetailsRow(iCounter++, "Symbols", "Flat", "+(n*6)", iSymbol, iSymbol * 6);

            score = score + (iMiddleDigitOrSymbols * 2);
            AddDetailsRow(iCounter++, "Middle Numbers or Symbols", "Flat", "+(n*2)", iMiddleDigitOrSymbols, iMiddleDigitOrSymbols * 2);

            int iReqCount = 0;
            // Five requirements; the bonus applies only when at least four are met, so four give
            // +8.
            if (pwd.Length >= 8) iReqCount++;
            if (iUpperCase > 0) iReqCount++;
            if (iLowerCase > 0) iReqCount++;
            if (iDigit > 0) iReqCount++;
            if (iSymbol > 0) iReqCount++;

            if (iReqCount > 3)
            {
                score = score + (iReqCount * 2);
                AddDetailsRow(iCounter++, "Requirments", "Flat", "+(n*2)", iReqCount, iReqCount * 2);
            }
            else
            {
                AddDetailsRow(iCounter++, "Requirments", "Flat", "+(n*2)", iReqCount, 0);
            }


            #endregion


            #region tally deductions

            AddDetailsRow(iCounter++, "Deductions", "", "", 0, 0);

            // Any password with no digits and no symbols loses its length here, including one made
            // only of spaces.
            if (iDigit == 0 && iSymbol == 0)
            {
                score = score - pwd.Length;
                AddDetailsRow(iCounter++, "Letters only", "Flat", "-n", pwd.Length, -pwd.Length);
            }
            else
            {
                AddDetailsRow(iCounter++, "Letters only", "Flat", "-n", 0, 0);
            }

            // Only all-digit input loses its length a second time here.
            if (iDigit == pwd.Length)
            {
                score = score - pwd.Length;
                AddDetailsRow(iCounter++, "Numbers only", "Flat", "-n", pwd.Length, -pwd.Length);
            }
            else
            {
                AddDetailsRow(iCounter++, "Numbers only", "Flat", "-n", 0, 0);
            }

            if (iRepeated > 1)
            {
                score = score - (iRepeated * (iRepeated - 1));
                AddDetailsRow(iCounter++, "Repeat Characters (Case Insensitive)", "Incr", "-(n(n-1))", iRepeated, -(iRepeated * (iRepeated - 1)));
            }

            score = score - (iConsUpperCase * 2);
            AddDetailsRow(iCounter++, "Consecutive Uppercase Letters", "Flat", "-(n*2)", iConsUpperCase, -(iConsUpperCase * 2));

            score = score - (iConsLowerCase * 2);
            AddDetailsRow(iCounter++, "Consecutive Lowercase Letters", "Flat", "-(n*2)", iConsLowerCase, -(iConsLowerCase * 2));

            score = score - (iConsDigit * 2);
            AddDetailsRow(iCounter++, "Consecutive Numbers", "Flat", "-(n*2)", iConsDigit, -(iConsDigit * 2));

            score = score - (iSeqAlpha * 3);
            AddDetailsRow(iCounter++, "Sequential Letters (3+)", "Flat", "-(n*3)", iSeqAlpha, -(iSeqAlpha * 3));

            score = score - (iSeqNumber * 3);
            AddDetailsRow(iCounter++, "Sequential Numbers (3+)", "Flat", "-(n*3)", iSeqNumber, -(iSeqNumber * 3));

            #endregion

            #region check the ranges

            // Clamped before rating, so the bands below cover every result.
            if (score > 100)
            {
                score = 100;
            }
            else if (score < 0)
            {
                score = 0;
            }

            // Bands of 20 (0–19, 20–39, 40–59, 60–79, 80–100), each mapped to a ResourceService
            // text.
            if (score >= 0 && score < 20)
            {
                strRating = ViewModelLocator.ResourceService.VeryWeak;
            }
            else if (score >= 20 && score < 40)
            {
                strRating = ViewModelLocator.ResourceService.Weak;
            }
            else if (score >= 40 && score < 60)
            {
                strRating = ViewModelLocator.ResourceService.Good;
            }
            else if (score >= 60 && score < 80)
            {
                strRating = ViewModelLocator.ResourceService.Strong;
            }
            else if (score >= 80 && score <= 100)
            {
                strRating = ViewModelLocator.ResourceService.VeryStrong;
            }

            #endregion

            //First row with final score.
            metric.Bonus = score;
            metric.Rate = strRating;

        }


        /// <summary>
        /// Appends one detail row after the score row; rows keep insertion order.
        /// </summary>
        private void AddDetailsRow(int Id, string Description, string Type, string Rate, int Count, int Bonus)
        {
            var metric = new PasswordStrengthMetric();
            metric.Level = Id;
            metric.Description = Description;
            metric.Type = Type;
            metric.Rate = Rate;
            metric.Count = Count;
            metric.Bonus = Bonus;
            _StrengthMetrics.Add(metric);
        }

        /// <summary>
        /// Used to generate a random password
        /// </summary>
        /// <returns>A random password</returns>
        public string GenerateRandomPassword()
        {
            // Membership.GeneratePassword returns 12 characters, at least 4 of them
            // non-alphanumeric.
            return System.Web.Security.Membership.GeneratePassword(12, 4);
        }
    }

}
