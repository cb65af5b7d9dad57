/*
 * Declares an empty internal class with only a parameterless constructor.
 */
using TozinProject.Data;

namespace TozinProject.UseCases.Financial
{
    internal class DeleteFinancialDocument
    {
        public DeleteFinancialDocument() 
        {
            
        }
    }
}
