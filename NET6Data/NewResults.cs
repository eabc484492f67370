/*
 * Holds two public, separately settable lists of Guids, each starting empty rather than null.
 */
using System;
using System.Collections.Generic;




namespace NET6Data
{ 
    public class NewResults
        
    {
        public List<Guid> ResultIds = new List<Guid>();
        public List<Guid> AimIds = new List<Guid>();
    }
}
