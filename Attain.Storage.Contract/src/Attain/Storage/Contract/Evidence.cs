using System;

namespace Attain.Storage.Contract
{
    public abstract class Evidence : Evidence<int>, IEvidence
    {
    
    }

    public abstract class Evidence<TKey> : IEvidence<TKey> // Audit Trail
    {
        public abstract TKey Id { get; set; }
        public string RemoteAddress { get; set; } // IP Address
        public string UserAgent { get; set; } // Device ID
        public DateTime Time { get; set; } // Time request is made
        public int? AccountId { get; set; } // Ui User
        public int? ProxyId { get; set; } // Actual ID of who is behind the UI User (BUID)
        public Guid? CorrelationId { get; set; } // Chain of commands involved in the web site request
    }
}
