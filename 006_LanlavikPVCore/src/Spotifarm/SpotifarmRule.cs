/*
 * Checks Spotifarm account input: a password rule on length and character classes, and an email
 * check delegated to BusinessHelper.CheckEmail.
 */
using System;
using Lanlavik.Data;

namespace Lanlavik.PV.Core.Spotifarm
{
    public static class SpotifarmRule
    {
        public static bool IsPasswordValid( string password )
        {
            // Length must be 8 to 64 inclusive; whitespace counts toward the length but toward no
            // class. A null password throws here.
            if( password.Length < 8 || password.Length > 64 )
            {
                return false;
            }

            bool containsUpperCasedLetter = false;
            bool containsLowerCasedLetter = false;
            bool containsDigit = false;
            bool containsSpecialCharacter = false;
            char[] specialChar = new char[] { '@', '#', '$', '%', '^', '&', '*', '–', '_', '!', '+', '=', '[', ']', '{', '}', '|', '\\', ':', '‘', ',', '.', '?', '/', '`', '~', '“', '(', ')', ';' };
            // Each character counts only for its first matching class; a character that is neither
            // a letter, a digit nor in specialChar, such as '<', counts for nothing.
            foreach( char character in password )
            {
                if( !char.IsWhiteSpace( character ) )
                {
                    if( char.IsUpper( character ) )
                    {
                        containsUpperCasedLetter = true;
                    }
                    else if( char.IsLower( character ) )
                    {
                        containsLowerCasedLetter = true;
                    }
                    else if( char.IsDigit( character ) )
                    {
                        containsDigit = true;
                    }
                    else if( Array.IndexOf( specialChar, character ) != -1 )
                    {
                        containsSpecialCharacter = true;
                    }
                }
            }


            int nbOfConditionsMetted = 0;
            if( containsUpperCasedLetter ) nbOfConditionsMetted++;
            if( containsLowerCasedLetter ) nbOfConditionsMetted++;
            if( containsDigit ) nbOfConditionsMetted++;
            if( containsSpecialCharacter ) nbOfConditionsMetted++;

            // Three of the four classes are enough: "Abcdefg1" passes with upper, lower and digit,
            // while "abcdefgh" meets only one and fails.
            return nbOfConditionsMetted >= 3;

        }

        public static bool IsEmailValid( string email )
        {
            // Null or empty is rejected without calling CheckEmail; otherwise validity is the
            // IsSuccess of CheckEmail's result.
            if( string.IsNullOrEmpty( email ) )
                return false;

            BusinessResult businessResult;
            BusinessHelper.CheckEmail( email, out businessResult, BusinessViolationLevel.Error, false );
            return businessResult.IsSuccess;
        }

    }
}
