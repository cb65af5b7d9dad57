/*
 * Holds a client's reply to a request, matched by RequestId, with a success flag, untyped Data and
 * an Error message.
 */
using System;

namespace TozinProject.DTOs.Requests.RPC
{
    public class ClientResponseDTO
    {
        public Guid RequestId { get; set; }
        public bool IsSuccess { get; set; }
        public object Data { get; set; }
        public string Error { get; set; }
    }
}
