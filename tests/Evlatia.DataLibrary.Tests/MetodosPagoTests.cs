/*
 * Saves a payment method, reads it back by id and from the active list, and checks the lookup by
 * credit form. It then cancels the method together with an id that matches nothing; only the real
 * method comes back cancelled, and it leaves the active list.
 */
using Evlatia.Entities;
using Xunit;

namespace Evlatia.DataLibrary.Tests
{
	/// <summary>
	/// Catálogo de métodos de pago.
	/// </summary>
	public class MetodosPagoTests : ConSesion
	{
		[Fact]
		public void GuardarListarYCancelar()
		{
			MetodoPago metodo = new MetodoPago { Nombre = "TRANSFERENCIA", EsCheque = Logical.Si, Status = Status.Activo };

			Assert.True(BMCajas.GuardarMetodoPago(metodo));
			Assert.NotEqual(0u, metodo.Id);
			// ModificadoPor takes the session employee 1 set by ConSesion.
			Assert.Equal(1u, metodo.ModificadoPor);

			MetodoPago leido = BMCajas.ObtenerMetodoPago(metodo.Id);
			Assert.Equal("TRANSFERENCIA", leido.Nombre);
			Assert.Equal(Logical.Si, leido.EsCheque);
			Assert.Contains(BMCajas.ObtenerMetodosPago(), m => m.Id == metodo.Id);
			// Credit form 18 is expected to map to exactly one method, id 5.
			Assert.Equal(5u, Assert.Single(BMCajas.ObtenerMetodosPagoPorFormaCredito(18)).Id);

			MetodosPago canceladas = BMCajas.CancelarMetodosPago(new[] { metodo.Id, 999999u });

			Assert.Equal(Status.Cancelado, Assert.Single(canceladas).Status);
			Assert.Equal(metodo.Id, canceladas[0].Id);
			Assert.DoesNotContain(BMCajas.ObtenerMetodosPago(), m => m.Id == metodo.Id);
		}
	}
}
