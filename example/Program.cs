/*
 * Signs employee 1 into the session that BMPersonal.ObtenerIdEmpleadoEnSesion reads, then saves
 * two payment methods through BMCajas, lists the active ones and cancels the second, printing each
 * result.
 */
using System;
using Evlatia.DataLibrary;
using Evlatia.DataLibrary.Seguridad;
using Evlatia.Entities;

// The point-of-sale program signs in the employee, then calls BMCajas.
Sesion.IdEmpleado = 1;

MetodoPago tarjeta = new MetodoPago { Nombre = "TARJETA DE DEBITO" };
MetodoPago vales = new MetodoPago { Nombre = "VALES DE DESPENSA" };
// Arguments are evaluated left to right, so the Id printed is read after GuardarMetodoPago returns
// and shows whatever the save left in it.
Console.WriteLine("Guardado {0}: {1} (id {2})", tarjeta.Nombre, BMCajas.GuardarMetodoPago(tarjeta), tarjeta.Id);
Console.WriteLine("Guardado {0}: {1} (id {2})", vales.Nombre, BMCajas.GuardarMetodoPago(vales), vales.Id);

foreach (MetodoPago metodo in BMCajas.ObtenerMetodosPago(Status.Activo))
	Console.WriteLine("Activo: {0} {1}", metodo.Id, metodo.Nombre);

MetodoPago cancelado = BMCajas.CancelarMetodoPago(vales.Id);
Console.WriteLine("Cancelado: {0} {1} {2}", cancelado.Id, cancelado.Nombre, cancelado.Status);
