/*
 * Exception that carries an integer problem code in a public field.
 */
using System;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public class INIException : Exception
    {
        public int nProblem;
        public INIException(int prob)
        {
            nProblem = prob;
        }
    }
}
