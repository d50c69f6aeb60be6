/*
 * Drives the order queue of the running server through its Orders channel, with the session token
 * the shared ServerFixture hands out. InsertOrderQueue returns the queue id that GetInsertedOrder
 * reads back. Sending a GUID already queued returns the first id and keeps the first payload.
 */
using System;
using BelvaTro.Services.Beans;
using BelvaTro.Services.Server;
using Xunit;
using static BelvaTro.Tests.ServerFixture;

namespace BelvaTro.Tests
{
    /// <summary>
    /// Coda degli ordini attraverso il server in esecuzione.
    /// </summary>
    [Collection("server")]
    public class OrdersTests
    {
        private readonly IOrders orders;
        private readonly string token;

        public OrdersTests(ServerFixture server)
        {
            orders = server.Canale<IOrders>("Orders");
            token = server.Entra();
        }

        [Fact]
        public void OrdineAccodatoERiletto()
        {
            // Byte 250 checks that values above 127 survive the round trip unchanged.
            byte[] dati = { 1, 2, 3, 250 };
            int id = ConToken(orders, token, () => orders.InsertOrderQueue(Guid.NewGuid(), dati));
            Assert.True(id > 0);

            SyncReturn letto = ConToken(orders, token, () => orders.GetInsertedOrder(id));
            Assert.True(letto.Result, letto.Message);
            Assert.Equal(dati, letto.Dati);
            // The order read back straight after queuing has NumSAP -1.
            Assert.Equal(-1, letto.NumSAP);
        }

        [Fact]
        public void StessoGuidAccodatoUnaVolta()
        {
            Guid uid = Guid.NewGuid();
            int primo = ConToken(orders, token, () => orders.InsertOrderQueue(uid, new byte[] { 1 }));
            // Same GUID with a different payload: the id stays the same and the stored bytes
            // remain { 1 }.
            int secondo = ConToken(orders, token, () => orders.InsertOrderQueue(uid, new byte[] { 2 }));
            int altro = ConToken(orders, token, () => orders.InsertOrderQueue(Guid.NewGuid(), new byte[] { 3 }));

            Assert.Equal(primo, secondo);
            Assert.NotEqual(primo, altro);
            Assert.Equal(new byte[] { 1 }, ConToken(orders, token, () => orders.GetInsertedOrder(primo)).Dati);
        }

        [Fact]
        public void OrdineInesistente()
        {
            // No order has this id, so the result is false with a "non trovato" message instead of
            // an exception.
            SyncReturn letto = ConToken(orders, token, () => orders.GetInsertedOrder(987654321));
            Assert.False(letto.Result);
            Assert.Contains("non trovato", letto.Message);
        }
    }
}
